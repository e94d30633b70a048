/*
 * Extends the NGUI scroll view with multi-touch blocking, a switch to ignore moves, optional fixed
 * bounds, tweened smooth scrolling with a completion callback, and delayed position resets. Drags
 * and moves are ignored while two or more touches are down. Each allowed move cancels a running
 * tween and is reported through OnRelativeMove. Every reset first validates the child layouts, and
 * resets run a few frames after ResetOnNextFrame or in LateUpdate after InstantiateInit.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common.Initialization;
using Assets.Views.Base.Common.Layouts;
using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    [AddComponentMenu("Braredex/Scroll View Extended")]
    public class ScrollView : UIScrollView, IInstantiateInitable
    {
        public int FrameDelay = 3;
        public bool NeedResetOnLoad = true;
        public UIWidget Bounds;
        public delegate void MoveRelativeHandler(Vector3 offset);
        public event MoveRelativeHandler OnRelativeMove;
        /// <summary>
        /// Write-only; while true, MoveRelative ignores every move.
        /// </summary>
        public bool DisableMove
        {
            set { _disableMove = value; }
        }

        /// <summary>
        /// Holds the offset given to the last MoveSmoothByTweener, kept until ResetObjectsOffset.
        /// </summary>
        public Vector3 ExtraOffset
        {
            get { return _offset; }
        }

        public bool IsRunningByMomentum
        {
            get { return !mPressed && mMomentum.magnitude > 0.0001f; }
        }

        public bool IsSpringing
        {
            get { return GetComponent<SpringPanel>() != null; }
        }

        public bool IsConstraintDrag
        {
            // True while pressed and the panel would need to move more than one unit to bring the
            // bounds back inside.
            get { return mPressed && mPanel.CalculateConstrainOffset(bounds.min, bounds.max).magnitude > 1f; }
        }

        public override Bounds bounds
        {
            get
            {
                // Bounds replaces the content bounds with a box of its size centered on the
                // origin: 400 by 300 gives corners at -200,-150 and 200,150.
                return Bounds == null
                    ? base.bounds
                    : new Bounds(new Vector3(0, 0), new Vector3(Bounds.width, Bounds.height));
            }
        }

        /// <summary>
        /// Set on each single-touch press: true when momentum is running after release and the last
        /// drag was out of bounds.
        /// </summary>
        public bool OnMomentumAfterConstraintDrag { get; protected set; }

        private IEnumerator _dirtyPositionEnumerator;

        private bool _moving;

        private Vector3 _offset;

        private TweenPosition _runningTween;

        private bool _isNeedLateReset;

        private bool _disableMove;

        private bool _draggingWhileConstraint;

        private bool _multiTouchEnabled;

        public override void Drag()
        {
            if (_multiTouchEnabled)
            {
                return;
            }

            base.Drag();
            _draggingWhileConstraint = IsConstraintDrag;
        }

        public override void Press(bool pressed)
        {
            // A second finger turns the block on; it stays on until a one-finger press or a
            // release with no touches left.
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

            if (_multiTouchEnabled)
            {
                return;
            }

            base.Press(pressed);
            OnMomentumAfterConstraintDrag = IsRunningByMomentum && _draggingWhileConstraint;
        }
        
        public override void MoveRelative(Vector3 relative)
        {
            if (_multiTouchEnabled || _disableMove)
            {
                return;
            }
            // A manual move cancels any smooth move.
            StopSmoothMove();                      
            base.MoveRelative(relative);
            RaiseOnRelativeMove(relative);
        }

        public void ResetObjectsOffset()
        {
            _offset = Vector3.zero;
        }
             
        public void MoveSmoothByTweener(Vector3 position, Vector3 offset, AnimationCurve curve, Action callback)
        {
            _moving = true;
            // The tween target is the negated position plus offset, so this sum is the distance to
            // cover; for example, 120 units take 0.4 s.
            var duration = GetDuration(transform.localPosition + position + offset);
            _runningTween = TweenPosition.Begin(gameObject, duration, -1f*(position + offset), curve);
            StartCoroutine(Move(callback));
            _offset = offset;
        }

        public void StopSmoothMove()
        {
            if (_moving && _runningTween != null)
            {
                _runningTween.Stop();
                _runningTween = null;
                _moving = false;
            }
        }

        private IEnumerator Move(Action callback)
        {
            var startPos = transform.localPosition;
            while (_moving)
            {
                // During a tween, listeners receive the new local position on each frame it
                // changes, not a relative offset.
                if (transform.localPosition != startPos)
                {
                    startPos = transform.localPosition;
                    RaiseOnRelativeMove(transform.localPosition);
                }

                // The loop ends once the tween component has disabled itself, or when
                // StopSmoothMove has cleared the moving flag.
                if (_runningTween != null && !_runningTween.enabled)
                {
                    _moving = false;
                    break;
                }

                yield return null;
            }
            // The callback runs when the tween ends and also after StopSmoothMove.
            _runningTween = null;
            if (callback != null)
            {
                callback();
            }
        }

        private float GetDuration(Vector3 delta)
        {
            var duration = 0.1f;
            // Distances under 50 take 0.1 s, those between 50 and 200 take 0.4 s, and those over
            // 200 take 0.8 s.
            var distance = Math.Sqrt(Math.Pow(delta.x, 2) + Math.Pow(delta.y, 2));
            if (distance < 50)
            {
                duration = 0.1f;
            }
            if (distance > 50 && distance < 200)
            {
                duration = 0.4f;
            }
            if (distance > 200)
            {
                duration = 0.8f;
            }
            return duration;
        }
        private void RaiseOnRelativeMove(Vector3 offset)
        {
            if (OnRelativeMove != null)
            {
                OnRelativeMove(offset);
            }
        }

        public void ResetOnNextFrame()
        {
            // Only one delayed reset waits at a time, and none starts while the object is
            // inactive.
            if (_dirtyPositionEnumerator != null || !gameObject.activeInHierarchy)
            {
                return;
            }

            _dirtyPositionEnumerator = ResetPositionWithDelay();
            StartCoroutine(_dirtyPositionEnumerator);

        }

        private IEnumerator ResetPositionWithDelay()
        {
            // With FrameDelay 3, the reset runs three frames after the call.
            for (var i = 0; i < FrameDelay; i++)
            {
                yield return null;
            }

            _dirtyPositionEnumerator = null;
            ResetPosition();
        }

        private void OnEnable()
        {
            // Deactivation stops a waiting reset without clearing it; it goes on where it stopped.
            if (_dirtyPositionEnumerator != null)
            {
                StartCoroutine(_dirtyPositionEnumerator);
            }
        }

        public void InstantiateInit()
        {
            // Flags a reset that the next LateUpdate performs once, after the base update; Awake
            // registers for this only when NeedResetOnLoad is set.
            _isNeedLateReset = true;
        }

        protected override void Awake()
        {
            base.Awake();

            if (NeedResetOnLoad)
            {
                InstantiateInitController.AddToInit(this);
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (_isNeedLateReset)
            {
                ResetPosition();
                _isNeedLateReset = false;
            }
        }

        [ContextMenu("ResetPosition")]
        public override void ResetPosition()
        {
            // Child layouts are validated first so the base reset works from their current
            // positions. Inactive children are skipped by GetComponentsInChildren's default.
            var layouts = GetComponentsInChildren<BaseLayout>();
            foreach (var layout in layouts)
            {
                layout.Validate();
            }
            base.ResetPosition();
        }
    }
}
