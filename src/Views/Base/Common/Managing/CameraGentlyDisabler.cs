/*
 * Hides and shows by switching the enabled flag of the required Camera component rather than
 * deactivating the GameObject, and records the result in GentlyDisabled.
 */
using UnityEngine;
using Assets.Views.NGUI.Controls.MainScene.Navigation;


namespace Assets.Views.Base.Common.Managing
{
    [RequireComponent(typeof(Camera))]
    public class CameraGentlyDisabler:MonoBehaviour, IGentlyDisabler
    {
        private Camera _camera;

        #region Complience with IGentlyDisabler

        public bool GentlyDisabled { get; private set; }

        public void OnEnable()
        {
            // The camera is looked up on the first enable; before that, EnableGently and
            // DisableGently do nothing and leave the flag unchanged.
            if(!_camera)
                _camera = gameObject.GetComponent<Camera>();
        }

        public void EnableGently()
        {
            if (_camera)
            {
                _camera.enabled = true;
                GentlyDisabled = false;
            }
        }

        public void DisableGently()
        {
            if (_camera)
            {
                _camera.enabled = false;
                GentlyDisabled = true;
            }
        }

        #endregion Complience with IGentlyDisabler

    }
}
