/*
 * Lets a swipe move a Container along the current Movement axis while dragging and, on release,
 * either reports a swipe through OnSwiped or tweens the container back to DestinationPosition.
 * UpdatePosition ends in OnFinishUpdatePosition on both the tweened and the immediate path, so a
 * subclass can hook the end of the settle.
 */
using Assets.ViewModel.Base;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
	public class SwipeMoveController : SwipeController
	{
		public Transform Container;

		public TweenPosition Tweener;

		protected virtual Vector3 DestinationPosition => Vector3.zero;

		public override void OnDrag(Vector2 delta)
		{
			base.OnDrag(delta);
			if (!(Container == null))
			{
				Vector3 localPosition = Container.localPosition;
				// Only the axis that matches Movement takes the delta; z is reset to 0.
				float x = localPosition.x + ((Movement != Movements.Horizontal) ? 0f : delta.x);
				Vector3 localPosition2 = Container.localPosition;
				Container.localPosition = new Vector3(x, localPosition2.y + ((Movement != Movements.Vertical) ? 0f : delta.y), 0f);
			}
		}

		public virtual void UpdatePosition()
		{
			if (Container != null && Tweener != null && MustUpdate())
			{
				// The tween borrows the duration and curve of the Tweener set in the inspector;
				// OnFinishUpdatePosition runs when it finishes.
				TweenPosition.Begin(Container.gameObject, Tweener.duration, DestinationPosition, Tweener.animationCurve).AddOnFinished(OnFinishUpdatePosition);
			}
			else
			{
				OnFinishUpdatePosition();
			}
		}

		public override void OnPress(bool isPressed)
		{
			if (isPressed)
			{
				base.OnPress(true);
			}
			else if (CanSwipe())
			{
				OnSwiped(Direction);
			}
			else
			{
				UpdatePosition();
			}
		}

		protected virtual void OnFinishUpdatePosition()
		{
		}

		protected bool MustUpdate()
		{
			float delta;
			if (Movement == Movements.Horizontal)
			{
				Vector3 localPosition = Container.localPosition;
				delta = localPosition.x - DestinationPosition.x;
			}
			else
			{
				delta = Container.localPosition.y - DestinationPosition.y;
			}
			// Any distance other than zero counts, so a container already exactly at its
			// destination skips the tween.
			return global::System.Math.Abs(delta) > 0f;
		}
	}
}
