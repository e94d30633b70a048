/*
 * Pinch-zoom controller for a camera. Update turns the change in distance between two touches into
 * a new Zoom value. PerformZoomChange clamps that value and writes it to the orthographic size or
 * field of view. It then optionally scales this transform by it, re-constrains the draggable
 * camera, and notifies every ICameraZoomListener under RootForBroadcasting, or under this object
 * when none is set. Awake seeds Zoom from the camera, Start sends the first notification, and
 * later enables send it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
    [RequireComponent(typeof(Camera))]
    public class CameraZoom : MonoBehaviour
    {
        #region Fields

        public UIDraggableCamera DragToUpdate;

        private Camera _camera;
        private bool _started;

        /// <summary>
        /// Seeded from the camera in Awake, so it can lie outside MinZoom..MaxZoom until the first
        /// PerformZoomChange clamps it.
        /// </summary>
        public float Zoom = 1;
        public float MinZoom = 1;
        public float MaxZoom = 2;
        public float TouchZoomSens = 0.1f;
        public float MouseWheelSens = 0.4f;
        public bool ChangeScale = true;

        public GameObject RootForBroadcasting;
        /// <summary>
        /// Whether the broadcast on re-enable also reaches inactive listeners; the one from Start
        /// never does.
        /// </summary>
        public bool IncludeInactiveOnEnable;

        #endregion

        #region Properties

        /// <summary>
        /// Maps to orthographicSize for orthographic cameras and to fieldOfView otherwise.
        /// </summary>
        private float CurrentCameraZoom
        {
            get
            {
                return _camera.orthographic ? _camera.orthographicSize : _camera.fieldOfView;
            }
            
            set
            {
                if (GetComponent<Camera>().orthographic)
                {
                    _camera.orthographicSize = value;
                }
                else
                {
                    GetComponent<Camera>().fieldOfView = value;
                }
            }
        }

        #endregion

        #region Unity Events

        protected void Awake()
        {
            _camera = GetComponent<Camera>();
            if (_camera == null)
            {
                throw new InvalidOperationException("Cannot init CameraZoom: no Camera componemt");
            }

            Zoom = CurrentCameraZoom;
        }

        protected void OnEnable()
        {
            if (_started)
            {
              // Before Start, _started is false and this is skipped, so Start sends the first
              // notification.
              BroadcastEvent(IncludeInactiveOnEnable);
            }
        }

        protected void Start()
        {
            if (DragToUpdate != null)
            {
                DragToUpdate.ConstrainToBounds(true);
            }

            _started = true;
            BroadcastEvent(false);
        }

        /// <summary>
        /// Reused on every broadcast and cleared before each fill, which avoids a new list per zoom
        /// step.
        /// </summary>
        private readonly List<ICameraZoomListener> _listeners = new List<ICameraZoomListener>();

        protected void Update()
        {
            if (Input.touchCount == 2)
            {
                var touchZero = Input.GetTouch(0);
                var touchOne = Input.GetTouch(1);

                var touchesCurDeltaPos = touchZero.position - touchOne.position;

                var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
                var touchesPrevDelta = touchZeroPrevPos - touchOnePrevPos;

                // Positive when the fingers move apart. Example: now 100 px apart and 80 before
                // gives 20. With deltaTime 0.02 that is 0.4, and with TouchZoomSens 0.1 Zoom drops
                // by 0.04.
                var distance = touchesCurDeltaPos.magnitude - touchesPrevDelta.magnitude;
                var distanceDiff = distance * Time.deltaTime;

                var newZoom = Zoom - distanceDiff * TouchZoomSens;
                PerformZoomChange(newZoom);
            }
        }

        #endregion

        #region Methods

        public void PerformZoomChange(float newZoom)
        {
            // The check runs before clamping. With Zoom at MaxZoom 2, a request of 2.5 passes it,
            // clamps back to 2 and still broadcasts.
            if (Math.Abs(Zoom - newZoom) < 0.001)
            {
                return;
            }

            Zoom = Mathf.Clamp(newZoom, MinZoom, MaxZoom);

            CurrentCameraZoom = Zoom;
            if (ChangeScale)
            {
                // Only x and y follow Zoom; z stays 1.
                transform.localScale = new Vector3(Zoom, Zoom, 1);
            }
            if (DragToUpdate != null)
            {
                DragToUpdate.ConstrainToBounds(true);
            }

            BroadcastEvent(false);
        }

        private void BroadcastEvent(bool includeInactive)
        {
            SendMessageToRoot(RootForBroadcasting, includeInactive);
        }

        public void SendMessageToRoot(GameObject root, bool includeInactive)
        {
            // Unity object truthiness: an unassigned or destroyed root falls back to this object.
            var targetRoot = root ? root : gameObject;

            _listeners.Clear();
            targetRoot.GetComponentsInChildren(includeInactive, _listeners);
            foreach (var listener in _listeners)
            {
                // Equals(null) catches destroyed Unity components, which a plain null check on the
                // interface reference would miss.
                if (listener == null || listener.Equals(null))
                {
                    continue;
                }

                listener.OnCameraZoomed(this);
            }
        }

        #endregion
    }
}
