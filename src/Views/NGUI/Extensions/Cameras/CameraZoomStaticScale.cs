/*
 * Scales this transform with the camera zoom, staying near its original size over most of the
 * range and growing toward MaxScale times that size as Zoom nears MaxZoom. Optionally it also
 * divides its original x position by a factor derived from that scale. The zoom range, original
 * scale and position are captured on the first call that applies. Zooms that arrive while disabled
 * are only remembered, then applied on the next enable after Start.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
    public class CameraZoomStaticScale : MonoBehaviour, ICameraZoomListener
    {
        public float MinScale = 1;
        public float MaxScale = 1.1f;

        public bool AddMoving;
        public float MoveCoefficient;

        public float Power = 4;

        [SerializeField]
        private CameraZoom _currentZoom;

        private Vector3 _originalPosition;
        private Transform _currenTransform;
        private float? _cameraMinSize;
        private float? _cameraMaxSize;
        private Vector3 _originalScale;
        private bool _started;

        protected void OnEnable()
        {
            if (_started)
                RaiseZoomed();
        }

        protected void Awake()
        {
            if (_currenTransform == null)
            {
                _currenTransform = transform;
            }
        }

        protected void Start()
        {
            RaiseZoomed();
            _started = true;
        }

        #region Implementation of ICameraZoomListener

        public void OnCameraZoomed(CameraZoom zoom)
        {
            if (!enabled || _currenTransform == null)
            {
                _currentZoom = zoom;
                return;
            }

            if (!_cameraMinSize.HasValue || !_cameraMaxSize.HasValue)
            {
                _cameraMinSize = zoom.MinZoom;
                _cameraMaxSize = zoom.MaxZoom;

                _originalScale = _currenTransform.localScale;
                _originalPosition = _currenTransform.localPosition;
            }

            // The zoom's position in the range, raised to Power; e.g. range 1..2, Zoom 1.5 and
            // Power 4 give 0.5^4 = 0.0625, so with scales 1..1.1 the factor is 1 + 0.1 × 0.0625 =
            // 1.00625.
            var p = (zoom.Zoom - _cameraMinSize.Value)/(_cameraMaxSize.Value - _cameraMinSize.Value);
            p = Mathf.Pow(p, Power);

            var s = (MaxScale - MinScale)*p + MinScale;
            transform.localScale = _originalScale*s;
            
            if (AddMoving)
            {
                // At scale 1 the logarithm is 0 and the divisor 1, leaving the original x
                // unchanged.
                var x = (float) System.Math.Log(s, MoveCoefficient) + 1f;
                transform.localPosition = new Vector3(_originalPosition.x/x, _originalPosition.y, _originalPosition.z);
            }

            _currentZoom = zoom;
        }

        #endregion

        private void RaiseZoomed()
        {
            if (_currentZoom != null)
                OnCameraZoomed(_currentZoom);
        }
    }
}
