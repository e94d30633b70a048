/*
 * Turns press and drag callbacks into swipe events along one axis. A press starts a timer and
 * zeroes the accumulated distance. Each drag adds its delta along the chosen axis and sets
 * Direction from the sign of the total. On release, if CanSwipe passes, the swipe is reported to
 * the OnSwiped override first and then to Swiped subscribers.
 */
using System;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe {
    public class SwipeController : InstantiateInitBehaviour{

        public enum Movements {
            Horizontal,
            Vertical
        }

        public enum Directions {
            Up,
            Down,
            Left,
            Right
        }

        public Movements Movement;
        public float MinTimeResponseValue = 0.3f;

        /// <summary>
        /// Distance past which a swipe counts however slow it was.
        /// </summary>
        protected float MinDistanceResponseValue = 40f;

        protected Directions Direction { get; private set; }

        /// <summary>
        /// Minimum distance for a quick swipe; smaller movements count as taps.
        /// </summary>
        private const float NotSwipeDistance = 5f;

        public delegate void SwipeDelegate(Directions direction);

        public event SwipeDelegate Swiped;

        private float _swipeTime;

        private float _distance;

        public virtual void OnDrag(Vector2 delta) {
            // Only the sign of the running total matters: drags of +30 and -50 on the horizontal
            // axis total -20, which gives Left.
            _distance += Movement == Movements.Vertical ? delta.y : delta.x;
            Direction = Movement == Movements.Horizontal 
                        ? (_distance > 0 ? Directions.Right : Directions.Left)
                        : (_distance > 0 ? Directions.Up : Directions.Down);
        }

        public virtual void OnPress(bool isPressed) {
            if (isPressed) {
                _swipeTime = Time.time;
                _distance = 0;
            }
            else if (CanSwipe()) {
                RaiseSwiped(Direction);
            }
        }

        public virtual void OnSwiped(Directions direction) {
        }

        private void RaiseSwiped(Directions direction) {
            // Zeroing the distance means a second release without a new press cannot fire again.
            _distance = 0;
            OnSwiped(Direction);
            if (Swiped != null) {
                Swiped(direction);
            }
        }       

        protected bool CanSwipe() {
            var distanceAbs = Math.Abs(_distance);
            var isRightDirection = Movement == Movements.Horizontal
                                ? Direction == Directions.Right || Direction == Directions.Left
                                : Direction == Directions.Up || Direction == Directions.Down;
            var swipeDistance = distanceAbs > NotSwipeDistance;
            // A swipe counts if released within MinTimeResponseValue after moving more than 5
            // units, or after moving more than MinDistanceResponseValue at any speed. Example: 30
            // units in 0.2 s fires, 30 units in 0.5 s does not, and 50 units fires at any speed.
            return isRightDirection && ((Time.time - _swipeTime <= MinTimeResponseValue && swipeDistance) || distanceAbs > MinDistanceResponseValue);
        }       
    }
}
