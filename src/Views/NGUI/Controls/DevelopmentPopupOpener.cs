/*
 * Opens the development popup on every frame in which exactly TouchCount fingers touch the screen.
 * The default is 6.
 */
using Assets.ViewModel.Base;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class DevelopmentPopupOpener : MonoBehaviour
    {
        public int TouchCount = 6;

        public void Update()
        {
            // The check repeats every frame, so Open is called again for each frame the touches
            // are held.
            if(Input.touchCount == TouchCount)
                Open();
        }

        private void Open()
        {
            AppViewModel.Popups.Open(PopupType.DevelopmentPopup, null);
        }
    }
}
