/*
 * Zoom listener that scales its transform between MinScale and MaxScale times its original scale,
 * following a power curve of the normalized zoom, and can also shift its x position. The first
 * enabled notification captures the zoom range and the original scale and position. The last zoom
 * source is stored so that Start and re-enabling can replay it.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
    public class CameraZoomStaticScale : MonoBehaviour, ICameraZoomListener
    {
        public float MinScale = 1;
        public float MaxScale = 1.1f;
        /// <summary>
        /// Higher powers keep the scale near MinScale for longer and push most of the change toward
        /// MaxZoom.
        /// </summary>
        public float Power = 4;
        public bool AddMoving;
        public float MoveCoefficient;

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
            {
                RaiseZoomed();
            }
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

        public void OnCameraZoomed(CameraZoom zoom)
        {
            if (!enabled || _currenTransform == null)
            {
                // While disabled, or before Awake, only the source is remembered so that
                // RaiseZoomed can apply it later.
                _currentZoom = zoom;
                return;
            }

            // The range, scale and position are captured once and reused for every later call.
            if (_cameraMinSize == null || _cameraMaxSize == null)
            {
                _cameraMinSize = zoom.MinZoom;
                _cameraMaxSize = zoom.MaxZoom;
                _originalScale = _currenTransform.localScale;
                _originalPosition = _currenTransform.localPosition;
            }

            // Example: MinZoom 1, MaxZoom 2 and Zoom 1.5 give t 0.5. Power 4 gives 0.0625, so the
            // scale is 1 + 0.1 × 0.0625 = 1.00625 times the original.
            var t = (zoom.Zoom - _cameraMinSize.Value) / (_cameraMaxSize.Value - _cameraMinSize.Value);
            t = Mathf.Pow(t, Power);

            var newValue = (MaxScale - MinScale) * t + MinScale;

            transform.localScale = _originalScale * newValue;

            if (AddMoving)
            {
                // Divisor is log base MoveCoefficient of the scale, plus one. At scale 1 the log
                // is 0, so x is unchanged.
                var newMove = (float) Math.Log(newValue, MoveCoefficient) + 1;
                transform.localPosition = new Vector3(_originalPosition.x / newMove, _originalPosition.y, _originalPosition.z); 
            }

            _currentZoom = zoom;
        }

        private void RaiseZoomed()
        {
            if (_currentZoom != null)
            {
                OnCameraZoomed(_currentZoom);
            }
        }
    }
}
