/*
 * Implements IGentlyDisabler by switching this object's Camera off or on and recording the choice
 * in GentlyDisabled. The camera is looked up on first use and then cached.
 */
using Assets.Views.NGUI.Controls.MainScene.Notification;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Navigation
{
    [RequireComponent(typeof(Camera))]
    public class LayerCameraGentlyDisabler: MonoBehaviour, IGentlyDisabler
    {
        private Camera _camera;

        public bool GentlyDisabled { get; private set; }

        private Camera Camera {
            get { return _camera ?? (_camera = GetComponent<Camera>()); }
        }

        public void EnableGently()
        {
            GentlyDisabled = false;
            Camera.enabled = true;
        }

        public void DisableGently()
        {
            GentlyDisabled = true;
            Camera.enabled = false;
        }
    }
}
