/*
 * Initialises the loading-state context on Start and lets Escape or Menu cancel the top-most open
 * alert.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.Views.Base.Common;
using UnityEngine;

namespace Assets.Views.Base.Controls.LoadingScene
{
    public class LoadingStateView : BaseView<LoadingStateContext>
    {

        protected void Start()
        {
            Context.Init();
        }
        
        protected void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
            {
                return;
            }

            // If no alert is open, the key press has no effect.
            var topPopupType = AppViewModel.Alerts.OpenedPopupType;
            if (topPopupType.HasValue)
            {
                AppViewModel.Alerts.TryCancel(topPopupType.Value);
            }
        }
    }
}
