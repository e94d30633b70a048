/*
 * Refits a draggable camera whenever the crop rect of its CameraToWidgetResizer or this object's
 * UIWidget changes size. The resizer first recomputes the camera viewport, and then the camera is
 * pulled back inside its bounds.
 */
using Assets.Views.Base.Common.Misc;


namespace Assets.Views.NGUI.Controls {

	/*===========================================================================*/
	[UnityEngine.RequireComponent(typeof(UIWidget))]
    public class CameraScrollController : DepthSetter {

		#region Fields

        public UIDraggableCamera DraggableCamera;
        public CameraToWidgetResizer WidgetResizer;

		#endregion

		#region MonoBehaviour

		public void Start() {
            // Without a resizer no handlers are attached, because ResizeCameraRect calls it
            // without a check.
            if (!WidgetResizer) {
                return;
            }
            WidgetResizer.CropRect.OnSizeChanged += ResizeCameraRect;
            GetComponent<UIWidget>().OnSizeChanged += ResizeCameraRect;
        }

        #endregion

        #region Events

        private void ResizeCameraRect() {
            WidgetResizer.Exec();
			DraggableCamera.ConstrainToBounds(true);
        }

		#endregion

	}
}
