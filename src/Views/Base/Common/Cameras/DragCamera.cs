/*
 * Extends NGUI's drag camera with per-axis locks, multi-touch suppression, public events and a
 * tweened move. Presses first update the multi-touch flag from the touch count, and while it is
 * set, drags and presses are not passed to the base class. MoveCameraWithTweener starts a position
 * tween whose length grows with the log of the distance. It also starts a coroutine that
 * re-constrains the camera each frame while _moving is set. The tween's finish handler clears
 * _moving, and the coroutine then stops the drag and raises the move-finished event.
 * DragCameraControl borrows its camera and draggable camera from a parent CameraScrollController
 * when they are not assigned.
 */
using System.Collections;

using Assets.Views.Base.Common.Animations.Tweens;
using Assets.Views.Base.Controls;

using UnityEngine;

namespace Assets.Views.Base.Common.Cameras
{
    [AddComponentMenu("Braredex/View/Controls/Drag Camera")]
    public class DragCamera : UIDragCamera
    {
        /// <summary>
        /// Lower bound, in seconds, on a tweened move's duration.
        /// </summary>
        private const float MinMovingTime = 0.1f;

        public Camera Camera;
        public TweenPosition CameraTweener;
        public TweenCameraZoom ZoomTweener;

        public bool EnableX = true;
        public bool EnableY = true;

        /// <summary>
        /// True while two or more fingers are down; such input is kept from the base drag logic.
        /// </summary>
        private bool _multiTouchEnabled;

        private bool _moving;

        private Coroutine _moveRoutine;

        #region Events

        public event System.Action OnCameraDrag;

        public event System.Action OnCameraMoveFinished;

        public event System.Action OnCameraDragFinished;

        public event System.Action OnCameraPressed;

        #endregion

        #region Unity Callbacks

        protected void OnEnable()
        {
            if(!draggableCamera)
            {
                return;
            }

            // Paired with the removals in OnDisable; with no draggableCamera at enable time,
            // nothing is subscribed.
            draggableCamera.onMoveFinished += OnMoveFinished;
            draggableCamera.onDragFinished += OnDragFinished;
        }

        protected void OnDisable()
        {
            if (!draggableCamera)
            {
                return;
            }

            draggableCamera.onMoveFinished -= OnMoveFinished;
            draggableCamera.onDragFinished -= OnDragFinished;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public entry points that route through the overrides, so axis locks and multi-touch
        /// rules still apply.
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
            // Axes are zeroed before the multi-touch check, so the drag event and the base class
            // only ever see unlocked motion.
            if (!EnableX)
            {
                delta.x = 0;
            }

            if (!EnableY)
            {
                delta.y = 0;
            }

            if (_multiTouchEnabled)
            {
                return;
            }

            if (OnCameraDrag != null)
            {
                OnCameraDrag();
            }

            base.OnDrag(delta);
        }

        protected void OnMoveFinished()
        {
            if (OnCameraMoveFinished != null)
            {
                OnCameraMoveFinished();
            }
        }

        protected void OnDragFinished()
        {
            if (OnCameraDragFinished != null)
            {
                OnCameraDragFinished();
            }
        }

        protected override void OnPress(bool isPressed)
        {
            // The flag is updated before the event fires and before deciding whether to forward
            // the press.
            ReenableMultiTouch(isPressed);

            if (OnCameraPressed != null && isPressed)
            {
                OnCameraPressed();
            }

            if (_multiTouchEnabled)
            {
                return;
            }

            base.OnPress(isPressed);
        }

        private void ReenableMultiTouch(bool pressed)
        {
            // One finger pressing clears the flag, two or more sets it, and a release with no
            // fingers left clears it. A release that leaves one finger keeps the previous value.
            if (Input.touchCount == 1 && pressed)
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

        public void MoveCameraWithTweener(Vector3 position, System.Action callback, bool tweenZoom = false, float targetZoom = 1f)
        {
            if (Camera == null || CameraTweener == null)
            {
                return;
            }

            _moving = true;

            var camPosition = Camera.transform.localPosition;
            // Planar distance in x and y; z is ignored.
            var hypotenuse = System.Math.Sqrt(System.Math.Pow(position.x - camPosition.x, 2) + System.Math.Pow(position.y - camPosition.y, 2));
            // Log base 1500: a distance of 1500 takes 1 second and 150 about 0.685. Below about
            // 2.08, including zero, where the log is negative infinity, the result is raised to
            // MinMovingTime.
            float animTime = (float)System.Math.Log(hypotenuse, 1500);

            if (animTime < MinMovingTime)
            {
                animTime = MinMovingTime;
            }

            if (OnCameraDrag != null)
            {
                OnCameraDrag();
            }

            // Started before the tween so the coroutine sees _moving already set.
            _moveRoutine = StartCoroutine(Move());

            // CameraTweener supplies only the curve; the tween runs on the camera's own object.
            var tweener = TweenPosition.Begin(Camera.gameObject, animTime, position, CameraTweener.animationCurve);
            tweener.SetOnFinished(
                () =>
                    {
                        // Clearing _moving lets the Move coroutine exit on a later frame and raise
                        // the move-finished event, so the callback runs before that event.
                        _moving = false;
                        draggableCamera.ConstrainToBounds(true);

                        if (callback != null)
                        {
                            callback();
                        }
                    });

            if (tweenZoom)
            {
                // ZoomTweener must be assigned when tweenZoom is true, since its curve is read
                // without a check.
                TweenCameraZoom.Begin(Camera.gameObject, animTime, targetZoom, ZoomTweener.animationCurve);
            }
        }

        private IEnumerator Move()
        {
            var startPos = Camera.transform.localPosition;
            while (_moving)
            {
                // Re-constrains only on frames where the camera moved, and stops any drag when
                // ConstrainToBounds reports true.
                if (Camera.transform.localPosition != startPos)
                {
                    startPos = Camera.transform.localPosition;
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
                CameraTweener.Stop();
                if (_moveRoutine != null)
                {
                    StopCoroutine(_moveRoutine);
                    _moveRoutine = null;
                }
                // An interrupted move raises the finished event here, because the coroutine that
                // would raise it was stopped.
                _moving = false;
                OnMoveFinished();
            }
            else
            {
                // When no tweened move is running, any drag is stopped. The finished event is
                // raised only when the draggable camera's object is inactive.
                draggableCamera.StopDragByConstrain();
                if (draggableCamera.gameObject.activeInHierarchy && draggableCamera.gameObject.activeSelf)
                {
                    return;
                }

                OnMoveFinished();
            }
        }

        #endregion

        public delegate void OnCameraPress(bool isPressed);
    }

    internal class DragCameraControl : DragCamera
    {
        #region Unity Callbacks

        protected void Start()
        {
            // Unity truthiness: either reference being unassigned or destroyed triggers the
            // lookup.
            if (!Camera || !draggableCamera)
            {
                var scrollController = GetComponentInParent<CameraScrollController>();
                if (!scrollController)
                {
                    return;
                }

                // Unsubscribes from the old draggable camera, swaps both references, then
                // subscribes to the new one.
                OnDisable();
                Camera = scrollController.Camera;
                draggableCamera = scrollController.DraggableCamera;
                OnEnable();
            }
        }

        #endregion
    }
}
