/*
 * Configures each item passed to InitItem for camera dragging. It reuses the item's DragCamera or
 * adds one, then copies this helper's axis locks, tweener, draggable camera and camera onto it,
 * overwriting any values already there.
 */
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
    public class DragCameraInitializationHelper : ItemPostInitHandler
    {
        public bool EnableX = true;
        public bool EnableY = true;

        public UIDraggableCamera DraggableCamera;
        public Camera Camera;
        public TweenPosition CameraTweener;

        protected override void InitItem(GameObject go)
        {
            var dragCamera = go.GetComponent<DragCamera>();

            // Tracks whether the component was just created, since only then does it need the
            // enable toggle below.
            var added = false;
            if (!dragCamera)
            {
                dragCamera = go.AddComponent<DragCamera>();
                added = true;
            }

            dragCamera.CameraTweener = CameraTweener;
            dragCamera.EnableX = EnableX;
            dragCamera.EnableY = EnableY;
            dragCamera.draggableCamera = DraggableCamera;
            dragCamera.Camera = Camera;

            if (added && dragCamera.enabled)
            {
                // OnEnable already ran during AddComponent; rerun it now that the fields are set.
                dragCamera.enabled = false;
                dragCamera.enabled = true;
            }
        }
    }
}
