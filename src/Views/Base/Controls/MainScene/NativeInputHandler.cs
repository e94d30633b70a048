/*
 * Each frame, turns the Escape or Menu key into a single back action for the main scene. In order:
 * it does nothing while the waiting view is active or when a popup was just closed; otherwise it
 * steps back through the forms chain; in the sector it asks whether to quit the game; on the
 * global map it leaves towers mode or goes back to the sector. Start throws if MainView is not
 * assigned, because popup handling needs it.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene
{   
    public class NativeInputHandler : MonoBehaviour
    {
        public MainSceneView MainView;

        protected void Start()
        {
            if (this.MainView == null)
            {
                throw new Exception("NativeInputHandler. MainSceneView required!");
            }
        }

        protected void Update()
        {
            // GetKeyDown is true only on the frame the key is pressed, so one press triggers one
            // action.
            if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
            {
                return;
            }
            // Если есть окно Loading - выходим
            if ((bool) AppViewModel.WaitingView.Active ||
                AppViewModel.CloseOpenedPopupOnBackClick(this.MainView.GetDoNotClosePopups()))
            {
                return;
            }

            // Because of the short-circuit above, a popup is closed only when the waiting view is
            // inactive, and this point is reached only if neither check stopped it.
            if (AppViewModel.Forms.FormsChainOpened.Value)
            {
                AppViewModel.Forms.OpenPrevious();
                return;
            }

            // Application.Quit runs only if the player confirms with Yes.
            if ((bool) AppViewModel.MainScene.Context.SectorActive)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-exitGameConfirmation"),
                    DialogResult.Yes | DialogResult.No, true, result =>
                    {
                        if (result == DialogResult.Yes)
                        {
                            Application.Quit();
                        }
                    }, null);
                return;
            }

            var globalMapContext = AppViewModel.MainScene.Context.GlobalMap;

            // Any other map mode ignores the key.
            switch (globalMapContext.GlobalMapMode.Value)
            {
                // Если карта в режиме башен
                case GlobalMapContext.GlobalMapStates.Towers:
                    globalMapContext.InvertMapMode();
                    break;

                // Если видимо глобальная карта
                case GlobalMapContext.GlobalMapStates.Normal:
                    AppViewModel.MainScene.OpenSector();
                    break;
            }
        }
    }
}
