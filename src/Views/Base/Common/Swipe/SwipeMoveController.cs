/*
 * Drags a Container along the swipe axis as deltas arrive. On release it either hands a detected
 * swipe to OnSwiped or tweens the Container back to DestinationPosition. Subclasses supply the
 * destination and react in OnFinishUpdatePosition.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Swipe
{
    public class SwipeMoveController : SwipeController
    {
        public Transform Container;
        public TweenPosition Tweener;
        
        protected virtual Vector3 DestinationPosition
        {
            get
            {
                return Vector3.zero;
            }
        }

        public override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);

            if (Container == null)
            {
                return;
            }

            var newPos = new Vector3(
                Container.localPosition.x + (Movement == Movements.Horizontal ? delta.x : 0),
                Container.localPosition.y + (Movement == Movements.Vertical ? delta.y : 0), 0);

            Container.localPosition = newPos;
        }

        public virtual void UpdatePosition()
        {
            if (Container != null && Tweener != null && MustUpdate())
            {
                // The tween reuses Tweener's duration and curve. Without a Container, a Tweener or
                // any distance to cover, OnFinishUpdatePosition runs at once.
                TweenPosition.Begin(Container.gameObject, Tweener.duration, DestinationPosition, Tweener.animationCurve)
                    .AddOnFinished(OnFinishUpdatePosition);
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
                return;
            }

            // Only OnSwiped is called here, so the Swiped event isn't raised from this class; the
            // summed distance is cleared by the next press.
            if (CanSwipe())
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
            // Any nonzero gap on the movement axis counts.
            return Math.Abs(Movement == Movements.Horizontal
                ? Container.localPosition.x - DestinationPosition.x
                : Container.localPosition.y - DestinationPosition.y) > 0;
        }
    }
}
