/*
 * Keeps the wizard popup placed with the forms-layer camera when form animation is enabled in the
 * app settings. OnEnable looks up the Forms layer camera and its AnimationFormController and
 * subscribes to MovingCompleted, and OnDisable unsubscribes. OnDestroy drops both references.
 * After each finished camera move, ChangePosition moves this object to the camera position while a
 * forms chain is open, or to the world origin otherwise.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using ViewModelBase = Assets.ViewModel.Base.AppViewModel;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
    public class WizardPopupController : MonoBehaviour
    {
        public WizardPopup Popup;

        private AnimationFormController _cameraController;
        private Camera _formCamera;

        protected void OnEnable()
        {
            // Each early return leaves _cameraController unset, so no handler is attached and
            // OnDisable has nothing to remove.
            if (!AppViewBase.Instance.Settings.EnableFormAnimation)
                return;

            _formCamera = ViewModelBase.Layers.GetLayerCamera(LayerId.Forms);
            if (_formCamera == null)
                return;

            _cameraController = _formCamera.GetComponent<AnimationFormController>();
            if (_cameraController == null)
                return;

            _cameraController.MovingCompleted += ChangePosition;
        }

        protected void OnDisable()
        {
            // Unlike OnEnable, this checks AppViewBase.Instance for null before reading its
            // settings.
            if (AppViewBase.Instance == null || !AppViewBase.Instance.Settings.EnableFormAnimation)
                return;

            if (_cameraController != null)
            {
                _cameraController.MovingCompleted -= ChangePosition;
            }
        }

        protected void OnDestroy()
        {
            _formCamera = null;
            _cameraController = null;
        }

        private void ChangePosition()
        {
            if (_formCamera != null)
            {
                // For example, with a chain open and the camera at (10, 0, -5), the popup moves to
                // (10, 0, -5); with no chain open it moves to (0, 0, 0).
                var position = ViewModelBase.Forms.FormsChainOpened
                    ? _formCamera.transform.position
                    : Vector3.zero;
                transform.position = position;
            }
        }
    }
}
