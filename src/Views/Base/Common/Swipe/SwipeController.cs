/*
 * Decides on release whether a drag was a swipe along one axis. Drag deltas on the chosen axis are
 * summed from press to release, and the sign of the sum gives the direction. On release, a swipe
 * is reported through OnSwiped and then the Swiped event.
 */
using Assets.Views.Base.Common.Initialization;
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Swipe
{
    public class SwipeController : InstantiateInitBehaviour
    {
        public delegate void SwipeDelegate(Directions direction);

        public enum Directions
        {
            Up = 0,
            Down = +1,
            Left = +2,
            Right = +3
        };

        public enum Movements
        {
            Horizontal,
            Vertical
        };

        private const float NotSwipeDistance = 5f;
        public Movements Movement;

        public event SwipeDelegate Swiped;
        protected Directions Direction { get; private set; }

        public float MinTimeResponseValue = 0.3f;
        protected float MinDistanceResponseValue = 40f;

        private float _swipeTime;
        private float _distance;

        public virtual void OnDrag(Vector2 delta)
        {
            // A positive sum means Right or Up; zero or negative means Left or Down.
            _distance += Movement == Movements.Horizontal ? delta.x : delta.y;
            Direction = 
                Movement == Movements.Horizontal
                ? (_distance > 0f ? Directions.Right : Directions.Left)
                : (_distance > 0f ? Directions.Up : Directions.Down);
        }

        public virtual void OnPress(bool isPressed)
        {
            if (isPressed)
            {
                _swipeTime = Time.time;
                _distance = 0f;
                return;
            }
            
            if (CanSwipe())
            {
                RaiseSwiped(Direction);
            }
        }

        public virtual void OnSwiped(Directions direction)
        {
        }

        private void RaiseSwiped(Directions direction)
        {
            // The sum is cleared before notifying, so the next gesture starts from zero.
            _distance = 0f;
            OnSwiped(Direction);
            if (Swiped != null)
            {
                Swiped(direction);
            }          
            return;
        }

        protected bool CanSwipe()
        {
            float distance = Math.Abs(_distance);
            bool swipeDirection = Movement == Movements.Horizontal
                ? Direction == Directions.Right || Direction == Directions.Left
                : Direction == Directions.Up || Direction == Directions.Down;

            // A swipe is either quick or long. For example, 10 units within 0.3 s passes the 5
            // unit quick limit, while a slower drag needs more than 40 units. The direction must
            // also belong to the current Movement axis, which fails if Movement changed after the
            // last drag.
            return swipeDirection && (Time.time - _swipeTime <= MinTimeResponseValue && distance > NotSwipeDistance
                   || distance > MinDistanceResponseValue);
        }
    }
}
