/*
 * Computes vertical limits for a draggable camera inside a constraint widget and moves the camera
 * to a point between them. The highest centre is half a camera height below the widget top and the
 * lowest is half a height above its bottom, so the whole view stays inside the widget.
 * MoveProportionally maps 0..1 onto that range and keeps the camera's x.
 */
namespace Assets.Views.NGUI.Controls {

	/*===========================================================================*/
	public class CameraSlider : UnityEngine.MonoBehaviour {

		#region Data

        public float CameraHeight {
            get {
				var camera = DraggableCamera.GetComponent<UnityEngine.Camera>();
                // The distance between viewport points (1,0) and (1,1) at the near plane is the
                // world height the camera sees.
                UnityEngine.Vector3 topRightCorner = camera.ViewportToWorldPoint(new UnityEngine.Vector3(1, 0, camera.nearClipPlane));
                UnityEngine.Vector3 bottomRightCorner = camera.ViewportToWorldPoint(new UnityEngine.Vector3(1, 1, camera.nearClipPlane));
                return (bottomRightCorner - topRightCorner).magnitude;
            }
        }

        public float ContainerTopY {
            get {
                // NGUI worldCorners run bottom-left, top-left, top-right, bottom-right, so index 1
                // gives the top and index 0 the bottom.
                return ConstraintWidget.worldCorners[1].y;
            }
        }

        public float ContainerBottomY {
            get {
                return ConstraintWidget.worldCorners[0].y;
            }
        }

        public float TopEdgeY {
            get {
                return ContainerTopY - CameraHeight / 2;
            }
        }

        public float BottomEdgeY {
            get {
                return ContainerBottomY + CameraHeight / 2;
            }
        }

        public UnityEngine.Vector2 CameraPosition {
            get {
                return DraggableCamera.transform.position;
            }
        }

        public float ConstraintWorldHeight {
            get {
                // This is negative when the widget is shorter than the view, and
                // MoveProportionally then moves upward from TopEdgeY as proportion grows.
                return TopEdgeY - BottomEdgeY;
            }
        }

		#endregion

		#region Fields
		
		public UIDraggableCamera DraggableCamera;
        public UIWidget ConstraintWidget;
		
		#endregion

		#region Interface

		/// <summary>
		/// Slides to specified proportion to the container with save camera X position.
		/// </summary>
		/// <param name="proportion">Proportion, between 0.0f and 1.0f, where 0.0f is
		/// top container bound and 1.0f is bottom container bound</param>
		public void MoveProportionally(float proportion) {
			if (!DraggableCamera || !ConstraintWidget) {
			    return;
			}
            proportion = UnityEngine.Mathf.Clamp01(proportion);
            // For example, top edge 10 and bottom edge 2 with proportion 0.25 give 10 - 8 * 0.25 =
            // 8.
            float y = TopEdgeY - ConstraintWorldHeight * proportion;
            // The two-argument Vector3 sets z to 0.
            DraggableCamera.transform.position = new UnityEngine.Vector3(CameraPosition.x, y);
		}

		#endregion

	}
}
