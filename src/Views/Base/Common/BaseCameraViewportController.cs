/*
 * Shifts a camera's viewport rectangle and adjusts its orthographic size and position for the part
 * pushed outside the screen. Initialize runs on every OnEnable: it records the starting position
 * and measures the world width and height of the viewport at the near plane. ChangeViewportRect
 * depends on those measurements and on CurrentCamera having been set.
 */
using UnityEngine;

namespace Assets.Views.Base.Common
{
    [RequireComponent(typeof(Camera))]
    public class BaseCameraViewportController : MonoBehaviour
    {
        public enum MoveDirections
        {
            Up,
            Down,
            Left,
            Right
        }

        public bool CropVertical;
        public bool CropHorizontal;
        /// <summary>
        /// Base point from which every ChangeViewportRect position is computed.
        /// </summary>
        protected Vector2 CameraPosition;
        protected Camera CurrentCamera;
        private float _height;
        private float _width;

        public void OnEnable()
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
            CurrentCamera = GetComponent<Camera>();
            CameraPosition = transform.position;
            var pMinimum = CurrentCamera.ViewportToWorldPoint(new Vector3(0, 0, CurrentCamera.nearClipPlane));
            var pMaximum_h = CurrentCamera.ViewportToWorldPoint(new Vector3(1, 0, CurrentCamera.nearClipPlane));
            var pMaximum_v = CurrentCamera.ViewportToWorldPoint(new Vector3(1, 1, CurrentCamera.nearClipPlane));

            // World span of the full viewport, measured along its bottom and right edges.
            _width = (pMaximum_h - pMinimum).magnitude;
            _height = (pMaximum_v - pMaximum_h).magnitude;
        }

        protected void ChangeViewportRect(float x, float y)
        {
            CurrentCamera.rect = new Rect(x, y, CurrentCamera.rect.width, CurrentCamera.rect.height);
            var rect = CurrentCamera.rect;
            var isDown = rect.y < 0;
            var isUp = rect.y + rect.height > 1;
            var isLeft = rect.x < 0;
            var isRight = rect.x + rect.width > 1;
            var offsetVertical = 0f;
            if (isDown)
            {
                offsetVertical = Mathf.Abs(rect.y);
            } else if (isUp)
            {
                offsetVertical = (rect.y + rect.height) - 1;
            }
            var offsetHorizontal = 0f;
            if (isLeft)
            {
                offsetHorizontal = Mathf.Abs(rect.x);
            }
            else if (isRight)
            {
                offsetHorizontal = rect.x + rect.width - 1;
            }
            // Example: y = -0.2 with height 1 gives isDown, an offset of 0.2 and an orthographic
            // size of 0.8; with CropVertical false the sign is +1, so y rises by 0.1 of the
            // measured height.
            CurrentCamera.orthographicSize = rect.height - offsetVertical;
            // Setting a crop flag flips the direction of the adjustment on that axis.
            var signHorizontal = CropHorizontal != isLeft ? 1 : -1;
            var signVertical = CropVertical != isDown ? 1 : -1;

            CurrentCamera.transform.position = new Vector3(
                CameraPosition.x + (signHorizontal * (offsetHorizontal * _width / 2)) + (((1f - rect.width) / 2) * _width),
                CameraPosition.y + (signVertical * (offsetVertical * _height / 2)) + (((1f - rect.height) / 2) * _height)
                );
        }
    }
}
