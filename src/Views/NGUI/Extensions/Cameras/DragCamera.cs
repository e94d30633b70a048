/*
 * Extends NGUI's drag-camera input forwarder with per-axis locks, a multi-touch guard and events
 * for drag, press, move-finish and drag-finish. Drags and presses are held back from the base
 * class while the multi-touch flag is set, so two-finger gestures don't pan. MoveCameraWithTweener
 * animates the camera to a point while a coroutine keeps it inside the draggable camera's bounds.
 * StopMoveCamera ends either that move or drag momentum. OnEnable and OnDisable pair the
 * subscriptions to the draggable camera's finish callbacks.
 */
using System;
using System.Collections;
using Assets.Views.NGUI.Controls;
using Assets.Views.NGUI.Extensions.Animations.Tweens;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
    [AddComponentMenu("Braredex/View/Controls/Drag Camera")]
    public class DragCamera : UIDragCamera
    {
        private const float MinMovingTime = .1f;

        public bool EnableX = true;
        public bool EnableY = true;

        public delegate void OnCameraPress( bool isPressed );

        public event Action OnCameraDrag;
        public event Action OnCameraMoveFinished;
        public event Action OnCameraDragFinished;
        public event Action OnCameraPressed;
        public event Action OnEnabled;

        public Camera Camera;

        public TweenPosition CameraTweener;
        public TweenCameraZoom ZoomTweener;

        private bool _multiTouchEnabled;
        private bool _moving;
        private Coroutine _moveRoutine;


        protected void OnEnable()
        {
            if (OnEnabled != null) OnEnabled();

            if (!draggableCamera)
                return;

            draggableCamera.onMoveFinished += OnMoveFinished;
            draggableCamera.onDragFinished += OnDragFinished;
        }

        protected void OnDisable()
        {
            if (!draggableCamera)
                return;

            draggableCamera.onMoveFinished -= OnMoveFinished;
            draggableCamera.onDragFinished -= OnDragFinished;
        }
        /// <summary>
        /// Public entry points so other code can feed input through the same axis locks and
        /// multi-touch guard.
        /// </summary>
        public void Drag(Vector2 delta)
        {
            OnDrag(delta);
        }

        public void Press(bool isPressed)
        {
            OnPress(isPressed);
        }

        protected override void OnDrag(Vector2 delta)
        {
            if (!EnableX)
            {
                delta.x = 0;
            }

            if (!EnableY)
            {
                delta.y = 0;
            }

            // The axis locks are applied first, but while the multi-touch flag is set the drag is
            // dropped entirely, with no OnCameraDrag event.
            if (_multiTouchEnabled)
                return;

            if (OnCameraDrag != null) OnCameraDrag();
            base.OnDrag(delta);
        }

        protected void OnMoveFinished()
        {
            if (OnCameraMoveFinished != null) OnCameraMoveFinished();
        }

        protected void OnDragFinished()
        {
            if (OnCameraDragFinished != null) OnCameraDragFinished();
        }

        protected override void OnPress(bool isPressed)
        {
            // Updated before anything else, so this press already sees the current finger count.
            ReenableMultiTouch(isPressed);

            if (OnCameraPressed != null)
            {
                if (isPressed)
                {
                    OnCameraPressed();
                }
            }

            if (_multiTouchEnabled)
                return;

            base.OnPress(isPressed);

        }

        private void ReenableMultiTouch(bool pressed)
        {
            // A first finger down clears the flag, a second finger sets it, and a release with no
            // fingers left clears it. A release that leaves one finger down keeps it set, so that
            // finger cannot drag until it is lifted and pressed again.
            if ((Input.touchCount == 1) && (pressed != false))
            {
                _multiTouchEnabled = false;
            }
            else if (Input.touchCount >= 2)
            {
                _multiTouchEnabled = true;
            }
            else if (!pressed && Input.touchCount == 0)
            {
                _multiTouchEnabled = false;
            }
        }

        public void MoveCameraWithTweener(Vector3 position, Action callback, bool tweenZoom = false, float targetZoom = 1)
        {
            if (Camera == null || CameraTweener == null)
                return;

            _moving = true;

            var currentPos = Camera.transform.localPosition;
            // Only x and y count toward the distance; z is ignored.
            var distance = Math.Sqrt(
                Math.Pow(position.x - currentPos.x, 2) +
                Math.Pow(position.y - currentPos.y, 2)
            );

            // Duration grows with the base-1500 logarithm of distance: 1500 units take 1 s, 150
            // take about 0.69 s, and anything under about 2 units, including 0, is raised to
            // MinMovingTime.
            var time = (float)Math.Log(distance, 1500);
            if (time < MinMovingTime)
                time = MinMovingTime;

            if (OnCameraDrag != null) OnCameraDrag();

            _moveRoutine = StartCoroutine(Move());

            // On finish the tween clears _moving, clamps the camera to bounds and runs the
            // callback. The Move coroutine notices the cleared flag on its next frame and raises
            // OnCameraMoveFinished, so the callback runs first.
            TweenPosition.Begin(Camera.gameObject, time, position, CameraTweener.animationCurve).SetOnFinished(() =>
            {
                _moving = false;
                draggableCamera.ConstrainToBounds(true);
                if (callback != null) callback();
            });

            if(tweenZoom)
                TweenCameraZoom.Begin(Camera.gameObject, time, targetZoom, ZoomTweener.animationCurve);
        }

        private IEnumerator Move()
        {
            Vector3 startPos = Camera.transform.localPosition;
            while (_moving)
            {
                if (Camera.transform.localPosition != startPos)
                {
                    startPos = Camera.transform.localPosition;
                    // Re-clamps only on frames where the camera actually moved, and stops drag
                    // momentum whenever ConstrainToBounds reports true.
                    if (draggableCamera.ConstrainToBounds(true))
                    {
                        draggableCamera.StopDragByConstrain();
                    }
                }
                yield return null;
            }

            draggableCamera.StopDragByConstrain();
            draggableCamera.ConstrainToBounds(true);
            OnMoveFinished();
        }

        public void StopMoveCamera()
        {
            if (_moving && CameraTweener != null)
            {
                // Stops the running tween and the Move coroutine, so completion is reported once,
                // here.
                CameraTweener.Stop();
                if (_moveRoutine != null)
                {
                    StopCoroutine(_moveRoutine);
                    _moveRoutine = null;
                }
                _moving = false;
                OnMoveFinished();
                return;
            }

            // Without a tweened move, only drag momentum is stopped; the finish event is raised
            // here only when the draggable camera's object is inactive.
            draggableCamera.StopDragByConstrain();

            if (!draggableCamera.gameObject.activeInHierarchy || !draggableCamera.gameObject.activeSelf)
                OnMoveFinished();

        }
    }

    class DragCameraControl : DragCamera
    {
        /// <summary>
        /// Fills a missing Camera or draggable camera from the nearest CameraScrollController in
        /// the parents. When it applies, both are replaced; with no controller, the fields stay as
        /// they are.
        /// </summary>
        protected void Start()
        {
            if (!Camera || !draggableCamera)
            {
                var camCtr = GetComponentInParent<CameraScrollController>();

                if (!camCtr) return;

                Camera = camCtr.Camera;
                var hadDraggable = draggableCamera;
                draggableCamera = camCtr.DraggableCamera;

                // OnEnable ran before this assignment, so subscribe here when it had nothing to subscribe to.
                if (!hadDraggable && draggableCamera)
                {
                    draggableCamera.onMoveFinished += OnMoveFinished;
                    draggableCamera.onDragFinished += OnDragFinished;
                }
            }
        }
    }
}
