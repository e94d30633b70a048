/*
 * Keeps a camera's orthographic size, or its field of view for a perspective camera, equal to
 * Zoom. Zoom changes through a two-finger pinch or PerformZoomChange. Each change clamps Zoom to
 * MinZoom..MaxZoom, optionally scales this transform and re-constrains the optional draggable
 * camera. It then calls OnCameraZoomed on every ICameraZoomListener beneath RootForBroadcasting,
 * or beneath this object when none is set. Start sends the first broadcast and marks _started,
 * after which each re-enable broadcasts again.
 */
using System;
using System.Collections.Generic;
using Assets.Views.NGUI.Controls;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
    [RequireComponent(typeof (Camera))]
    public class CameraZoom : MonoBehaviour
    {
        public float Zoom = 1;

        public float MinZoom = 1f;
        public float MaxZoom = 2f;

        public float TouchZoomSens = .1f;
        public float MouseWheelSens = .4f;

        public UIDraggableCamera DragToUpdate;

        public GameObject RootForBroadcasting;

        public bool IncludeInactiveOnEnable = false;

        public bool ChangeScale = true;

        private readonly List<ICameraZoomListener> _listeners = new List<ICameraZoomListener>();



        private Camera _camera;
        private bool _started;


        /// <summary>
        /// Reads and writes whichever camera property matches the projection mode.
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
                    _camera.orthographicSize = value;
                else GetComponent<Camera>().fieldOfView = value;
            }
        }

        #region MonoBehaviour
        protected void Awake()
        {
            _camera = GetComponent<Camera>();

            if (_camera == null)
            {
                throw new InvalidOperationException("Cannot init CameraZoom: no Camera componemt");
            }

            // Zoom starts from the camera's current value, which may lie outside MinZoom..MaxZoom
            // until the first change clamps it.
            Zoom = CurrentCameraZoom;
        }

        protected void OnEnable()
        {
            if (_started)
                BroadcastEvent(IncludeInactiveOnEnable);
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
        #endregion MonoBehaviour
        
        protected void Update()
        {
            if (Input.touchCount == 2)
            {
                Touch touchOne = Input.GetTouch(0);
                Touch touchTwo = Input.GetTouch(1);
                
                Vector2 distVector = touchOne.position - touchTwo.position;
                
                Vector2 prevDistVectorOne = touchOne.position - touchOne.deltaPosition;
                Vector2 prevDistVectorTwo = touchTwo.position - touchTwo.deltaPosition;
                Vector2 prevDistVector = prevDistVectorOne - prevDistVectorTwo;
                
                // Change in finger separation this frame, in pixels: positive when the fingers
                // spread, negative when they pinch together.
                float prevTouchDistance = distVector.magnitude - prevDistVector.magnitude;
                
                float zoomModifierSpeed = prevTouchDistance * Time.deltaTime;
                
                // Spreading lowers Zoom and pinching raises it; e.g. a 50-pixel spread at
                // deltaTime 0.02 with TouchZoomSens 0.1 subtracts 50 × 0.02 × 0.1 = 0.1.
                var newZoom = Zoom - ( zoomModifierSpeed * TouchZoomSens );

                PerformZoomChange(newZoom);
            }
        }

        public void PerformZoomChange( float newZoom )
        {
            // Changes under 0.001, measured before clamping, are ignored and broadcast nothing.
            if( System.Math.Abs(Zoom - newZoom) < 0.001 )
                return;

            Zoom = Mathf.Clamp( newZoom, MinZoom, MaxZoom );

            CurrentCameraZoom = Zoom;

            if (ChangeScale)
            {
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
            this.SendMessageToRoot( RootForBroadcasting, includeInactive );
        }

        public void SendMessageToRoot( GameObject root, bool includeInactive )
        {
            var target = !root ? this.gameObject : root;

            // The listener list is reused, so it is cleared before each fill.
            _listeners.Clear();
            target.GetComponentsInChildren<ICameraZoomListener>(includeInactive, _listeners);

            foreach (var listener in _listeners)
            {
                // The Equals(null) test also skips listeners whose Unity object has been
                // destroyed.
                if(listener == null || listener.Equals(null)) continue;

                listener.OnCameraZoomed( this );
            }
        }
    }
}
