/*
 * Gives every item reported by the post-init provider a DragCamera. It copies this helper's
 * camera, tweener, draggable camera and axis flags onto it.
 */
using Assets.Views.Base.Common.Cameras;

using UnityEngine;

namespace Assets.Views.Base.Common.Initialization
{
    public class DragCameraInitializationHelper : ItemPostInitHandler
    {
        public UIDraggableCamera DraggableCamera;
        public Camera Camera;
        public TweenPosition CameraTweener;

        public bool EnableX = true;

        public bool EnableY = true;

        protected override void InitItem(GameObject go)
        {
            // An existing DragCamera is reused and overwritten. Only a newly added one gets the
            // enable toggle below.
            var dragCamera = go.GetComponent<DragCamera>();
            var added = false;
            if (!dragCamera)
            {
                dragCamera = go.AddComponent<DragCamera>();
                added = true;
            }

            dragCamera.CameraTweener = this.CameraTweener;
            dragCamera.EnableX = this.EnableX;
            dragCamera.EnableY = this.EnableY;
            dragCamera.draggableCamera = this.DraggableCamera;
            dragCamera.Camera = this.Camera;

            if (added && dragCamera.enabled)
            {
                // OnEnable already ran during AddComponent; rerun it now that the fields are set.
                dragCamera.enabled = false;
                dragCamera.enabled = true;
            }
        }
    }
}
