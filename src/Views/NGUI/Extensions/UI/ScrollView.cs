/*
 * Extends NGUI's UIScrollView with an optional Bounds widget that replaces the computed content
 * bounds, no drag or press handling while two or more touches are down, a DisableMove switch,
 * tweened scrolling with per-frame OnRelativeMove notices, and delayed or late position resets
 * that validate child BaseLayouts first. MoveRelative cancels any running tweened move before
 * applying a manual move. Awake registers with InstantiateInitController when NeedResetOnLoad is
 * set, and InstantiateInit then flags a reset that LateUpdate performs once.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc.Attributes;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI
{
	[AddComponentMenu("Braredex/Scroll View Extended")]
	public class ScrollView : UIScrollView, IInstantiateInitable
	{
		public delegate void MoveRelativeHandler(Vector3 offset);

		/// <summary>
		/// Number of frames ResetOnNextFrame waits before resetting.
		/// </summary>
		public int FrameDelay = 3;

		public bool NeedResetOnLoad = true;

		private IEnumerator _dirtyPositionEnumerator;

		public UIWidget Bounds;

		private bool _moving;

		private Vector3 _offset;

		private TweenPosition _runningTween;

		private bool _isNeedLateReset;

		private bool _disableMove;

		private bool _draggingWhileConstraint;

		private bool _multiTouchEnabled;

		private MoveRelativeHandler _relativeMove;

		public event MoveRelativeHandler OnRelativeMove
		{
			add
			{
				_relativeMove = (MoveRelativeHandler)Delegate.Combine(_relativeMove, value);
			}
			remove
			{
				_relativeMove = (MoveRelativeHandler)Delegate.Remove(_relativeMove, value);
			}
		}

		public bool DisableMove
		{
			set
			{
				_disableMove = value;
			}
		}

		/// <summary>
		/// Keeps the last offset given to MoveSmoothByTweener until ResetObjectsOffset sets it back
		/// to zero.
		/// </summary>
		public Vector3 ExtraOffset => _offset;

		public bool IsRunningByMomentum
		{
			get
			{
				// Momentum counts only while not pressed and above a magnitude of 0.0001.
				if (!mPressed)
				{
					return mMomentum.magnitude > 0.0001f;
				}
				return false;
			}
		}

		public bool IsSpringing => GetComponent<SpringPanel>() != null;

		public bool IsConstraintDrag
		{
			get
			{
				if (!mPressed)
				{
					return false;
				}
				// True while pressed with the content more than 1 unit outside the panel's
				// constraints.
				if (mPanel.CalculateConstrainOffset((Vector2)bounds.min, (Vector2)bounds.max).magnitude > 1f)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Only the widget's size is used, centred on the origin; its position is ignored.
		/// </summary>
		public override Bounds bounds => (!(Bounds == null)) ? new Bounds(new Vector3(0f, 0f), new Vector3(Bounds.width, Bounds.height)) : base.bounds;

		public bool OnMomentumAfterConstraintDrag
		{
			get;
			protected set;
		}

		public override void Drag()
		{
			if (!_multiTouchEnabled)
			{
				base.Drag();
				// Recorded on each drag, so Press on release can tell whether the last drag was
				// outside the constraints.
				_draggingWhileConstraint = IsConstraintDrag;
			}
		}

		public override void Press(bool pressed)
		{
			// One finger pressing clears multi-touch mode, two or more set it, and a full release
			// clears it; any other case keeps the previous mode.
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
			if (!_multiTouchEnabled)
			{
				base.Press(pressed);
				// True when the release leaves momentum running after a drag that ended outside
				// the constraints.
				OnMomentumAfterConstraintDrag = (IsRunningByMomentum && _draggingWhileConstraint);
			}
		}

		public override void MoveRelative(Vector3 relative)
		{
			if (!_multiTouchEnabled && !_disableMove)
			{
				// A manual move cancels the tween first so the two never move the view at once.
				StopSmoothMove();
				base.MoveRelative(relative);
				RaiseOnRelativeMove(relative);
			}
		}

		public void ResetObjectsOffset()
		{
			_offset = Vector3.zero;
		}

		public void MoveSmoothByTweener(Vector3 position, Vector3 offset, AnimationCurve curve, Action callback)
		{
			_moving = true;
			// Example: from local position (0,0) with position (0,120) and zero offset the
			// distance is 120, so the tween runs 0.4 s toward (0,-120).
			float duration = GetDuration(base.transform.localPosition + position + offset);
			_runningTween = TweenPosition.Begin(base.gameObject, duration, -1f * (position + offset), curve);
			StartCoroutine(Move(callback));
			_offset = offset;
		}

		public void StopSmoothMove()
		{
			if (_moving && !(_runningTween == null))
			{
				_runningTween.Stop();
				_runningTween = null;
				_moving = false;
			}
		}

		/// <summary>
		/// StopSmoothMove clears _moving, so this loop also ends then and the callback still runs.
		/// </summary>
		private IEnumerator Move(Action callback)
		{
			Vector3 startPos = base.transform.localPosition;
			while (_moving)
			{
				if (base.transform.localPosition != startPos)
				{
					startPos = base.transform.localPosition;
					// Subscribers get the absolute local position here, whereas MoveRelative
					// passes a delta.
					RaiseOnRelativeMove(base.transform.localPosition);
				}
				// The loop ends once the tween component has disabled itself.
				if (_runningTween != null && !_runningTween.enabled)
				{
					break;
				}
				yield return null;
			}
			_moving = false;
			_runningTween = null;
			callback?.Invoke();
		}

		private float GetDuration(Vector3 delta)
		{
			float duration = 0.1f;
			double distance = Math.Sqrt(Math.Pow(delta.x, 2.0) + Math.Pow(delta.y, 2.0));
			// Under 50 gives 0.1 s, between 50 and 200 gives 0.4 s, over 200 gives 0.8 s; exactly
			// 50 or 200 matches none and keeps 0.1 s.
			if (distance < 50.0)
			{
				duration = 0.1f;
			}
			if (distance > 50.0 && distance < 200.0)
			{
				duration = 0.4f;
			}
			if (distance > 200.0)
			{
				duration = 0.8f;
			}
			return duration;
		}

		private void RaiseOnRelativeMove(Vector3 offset)
		{
			if (_relativeMove != null)
			{
				_relativeMove(offset);
			}
		}

		public void ResetOnNextFrame()
		{
			// Only one reset waits at a time, and an inactive object cannot start a coroutine, so
			// the request is then dropped.
			if (_dirtyPositionEnumerator == null && base.gameObject.activeInHierarchy)
			{
				_dirtyPositionEnumerator = ResetPositionWithDelay();
				StartCoroutine(_dirtyPositionEnumerator);
			}
		}

		private IEnumerator ResetPositionWithDelay()
		{
			for (int i = 0; i < FrameDelay; i++)
			{
				yield return null;
			}
			// Cleared before resetting so that a later ResetOnNextFrame can schedule again.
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
			// Every child BaseLayout is validated before the base reset computes the position.
			foreach (BaseLayout baseLayout in GetComponentsInChildren<BaseLayout>())
			{
				baseLayout.Validate();
			}
			base.ResetPosition();
		}
	}
}
