/*
 * Whenever the crop rect of WidgetResizer or this object's UIWidget changes size, the camera rect
 * is refitted and the draggable camera is pulled back inside its bounds. Nothing is subscribed
 * when WidgetResizer is unset.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    [RequireComponent(typeof(UIWidget))]
    public class CameraScrollController : DepthSetter {
        public UIDraggableCamera DraggableCamera;
        public CameraToWidgetResizer WidgetResizer;

        public void Start () {
            if (!WidgetResizer) {
                return;
            }
            WidgetResizer.CropRect.OnSizeChanged += ResizeCameraRect;
            GetComponent<UIWidget>().OnSizeChanged += ResizeCameraRect;
        }

        private void ResizeCameraRect () {
            WidgetResizer.Exec();
            DraggableCamera.ConstrainToBounds(true);
        }
    }
}
