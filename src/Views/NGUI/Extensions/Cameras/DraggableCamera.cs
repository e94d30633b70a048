/*
 * A drag camera built on NGUI's UIDraggableCamera that can snap to its bounds on Start and again
 * whenever the bounds rect moves or resizes. It raises OnDrag with each raw drag delta and can
 * slow movement as the camera nears or passes its bounds. OnEnable subscribes to the UIRect on
 * rootForBounds and OnDisable removes the same handlers, sharing _subscribedRect between them.
 * Drag moves the transform and builds momentum. OnMoveFinished re-constrains and disables any
 * SpringPosition on this object when ConstrainToBounds reports true.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Cameras
{
	public class DraggableCamera : UIDraggableCamera
	{
		public bool ConstraintOnStart = true;
		
		public bool SubscribeToBounds;
		
		public bool EnableSpringPressing;

		public Vector2 SpringPressingScale = new Vector2(1, 1);

		private UIRect _subscribedRect;
		private Vector2 _springPressing;

		public event System.Action<Vector2> OnDrag;

		protected override void Start()
		{
			base.Start();

			if (ConstraintOnStart)
			{
				//We can use this script to lazily constrain only on start.
				//It is useful for cases when we don't know the exact time, when we need to constrain. 
				ConstrainToBounds(true);
			}
		}

		protected void OnEnable()
		{
			if (!SubscribeToBounds || !rootForBounds)
			{
				return;
			}
            
			// The rect is kept so that OnDisable unsubscribes from the same object even if
			// rootForBounds is changed while enabled.
			_subscribedRect = rootForBounds.GetComponent<UIRect>();
			if (!_subscribedRect)
			{
				return;
			}

			_subscribedRect.OnPositionChanged += OnBoundsChanged;
			_subscribedRect.OnSizeChanged += OnBoundsChanged;
		}

		protected void OnDisable()
		{
			if (!SubscribeToBounds)
			{
				return;
			}

			if (!_subscribedRect)
			{
				return;
			}

			_subscribedRect.OnPositionChanged -= OnBoundsChanged;
			_subscribedRect.OnSizeChanged -= OnBoundsChanged;
			_subscribedRect = null;
		}

		private void OnBoundsChanged()
		{
			ConstrainToBounds(true);
		}

		public override void Drag(Vector2 delta)
		{
			if (smoothDragStart && !mDragStarted)
			{
				mDragStarted = true;
				return;
			}

			if (OnDrag != null)
			{
				OnDrag(delta);
			}

			mIsMove = true;
			mDrag = true;

			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
			if (mRoot != null)
			{
				delta *= mRoot.pixelSizeAdjustment;
			}

			// A factor of (1,1) leaves the delta unscaled when spring pressing is off.
			_springPressing = new Vector2(1, 1);

			if (EnableSpringPressing)
			{
				// Each axis of the offset to the bounds is reset to 1 when it lies outside [-1,1],
				// then turned into a factor of 1 - |offset / scale|. For example, offset.x 0.5
				// with SpringPressingScale.x 1 gives 0.5 and halves horizontal movement, while
				// offset 1 gives 0 and stops it. A scale of 0.0001 or less makes the factor 0.
				_springPressing = CalculateConstrainOffset();

				if (_springPressing.x > 1f || _springPressing.x < -1f)
					_springPressing.x = 1f;

				if (_springPressing.y > 1f || _springPressing.y < -1f)
					_springPressing.y = 1f;

				_springPressing.x = SpringPressingScale.x > 0.0001f ? 1f - Mathf.Abs(_springPressing.x / SpringPressingScale.x) : 0;
				_springPressing.y = SpringPressingScale.y > 0.0001f ? 1f - Mathf.Abs(_springPressing.y / SpringPressingScale.y) : 0;
			}

			// The delta is negated so the view follows the finger, and multiplied by
			// orthographicSize so the distance moved matches the current zoom. The result is then
			// rounded to whole pixels.
			Vector2 offset = RoundToPixel(new Vector2(delta.x * -scale.x * _springPressing.x, delta.y * -scale.y * _springPressing.y) * mCam.orthographicSize);
			mTrans.localPosition += (Vector3)offset;
			// Adds the step, weighted by momentumAmount, to the momentum and blends 67% of the way
			// toward that sum, so momentum builds over several drag events.
			mMomentum = Vector2.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);

			// Unless the effect is MomentumAndSpring, reaching the bounds ends the move at once:
			// momentum and scroll are zeroed and the finish handling runs.
			if (dragEffect != UIDragObject.DragEffect.MomentumAndSpring && ConstrainToBounds(true))
			{
				mMomentum = Vector2.zero;
				mScroll = 0f;
				OnMoveFinished();
				mIsMove = false;
			}

		}

		protected override void OnMoveFinished()
		{
			base.OnMoveFinished();

			// The argument is true, meaning an immediate snap, for every drag effect except
			// MomentumAndSpring.
			if (ConstrainToBounds(dragEffect != UIDragObject.DragEffect.MomentumAndSpring))
			{
				SpringPosition helper = GetComponent<SpringPosition>();
				if (helper != null)
				{
					helper.enabled = false;
				}
			}
		}
	}
}
