/*
 * Opens the development popup when exactly TouchCount fingers touch the screen. The check runs
 * every frame, so Open is called on each frame the count holds.
 */
using Assets.ViewModel.Base;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class DevelopmentPopupOpener : MonoBehaviour
    {
        public int TouchCount = 6;

        public void Update()
        {
            if (Input.touchCount == TouchCount)
                Open();
        }

        private void Open()
        {
            AppViewModel.Popups.Open(PopupType.DevelopmentPopup);
        }
    }
}
