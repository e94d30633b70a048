/*
 * Measures the camera's visible world height and turns a 0..1 proportion into a vertical camera
 * position inside ConstraintWidget.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class CameraSlider : MonoBehaviour {
        public UIDraggableCamera DraggableCamera;
        public UIWidget ConstraintWidget;

        /// <summary>
        /// World distance between the viewport's bottom-right and top-right corners at the near
        /// clip plane, so it is the view's world height.
        /// </summary>
        public float CameraHeight {
            get {
                var p1 = DraggableCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(1, 0, DraggableCamera.GetComponent<Camera>().nearClipPlane));
                var p2 = DraggableCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(1, 1, DraggableCamera.GetComponent<Camera>().nearClipPlane));
                return (p2 - p1).magnitude;
            }
        }

        public float ContainerTopY {
            get { return ConstraintWidget.worldCorners[1].y; }
        }

        public float ContainerBottomY {
            get { return ConstraintWidget.worldCorners[0].y; }
        }

        public float TopEdgeY {
            // Highest camera centre that still keeps the whole view inside the container.
            get { return ContainerTopY-CameraHeight/2; }
        }

        public float BottomEdgeY {
            get { return ContainerBottomY+CameraHeight/2; }
        }

        public Vector2 CameraPosition {
            get { return DraggableCamera.transform.position; }
        }

        public float ConstraintWorldHeight {
            get { return TopEdgeY-BottomEdgeY; }
        }

        /// <summary>
        /// Proportion 0 is the top edge and 1 the bottom edge. Example: container y from 0 to 20,
        /// CameraHeight 4, gives TopEdgeY 18 and BottomEdgeY 2, so 0.25 maps to 18 - 16 * 0.25 =
        /// 14.
        /// </summary>
        public void MoveProportionally (float proportion) {
            if (!DraggableCamera || !ConstraintWidget) {
                return;
            }
            proportion = Mathf.Clamp01(proportion);
            var newPos = TopEdgeY - ConstraintWorldHeight * proportion;
            // The two-argument Vector3 constructor sets z to 0.
            DraggableCamera.transform.position = new Vector3(CameraPosition.x, newPos);
        }
    }
}
