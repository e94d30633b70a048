/*
 * Slides the object horizontally with an NGUI TweenPosition according to a bound direction value.
 * A value of 1 moves it to x = 220, 2 moves it back to the position captured at bind time, and 3
 * moves it to x = -220. Bind captures the starting position from Tween, and OnEnabled snaps the
 * object back to it instantly. A value of 0, an inactive object or any other value leaves the
 * object where it is.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    // This binding is used for unity TweenPosition which can animate object horizontally.
    public class SectorMenuTweenBinding : Binding
    {
        /// <summary>
        /// An absolute x coordinate for the docked positions, not an offset from the starting
        /// position.
        /// </summary>
        private const int HorizontalShift = 220;
        private const float Duration = 0.4f;

        public TweenPosition Tween;

        /// <summary>
        /// Path for tweening direction.
        /// </summary>
        protected Property<int> TweenDirectionIndex;

		/// <summary>Initial TweenPosition position before the animation started</summary>
        private Vector3 _initPosition;
        
        /// <summary>Left docked TweenPosition position</summary>
        private Vector3 _leftPosition;
        
        /// <summary>Right docked TweenPosition position</summary>
        private Vector3 _rightPosition;

        /// <summary>Flag, indicates, that the initial position has been set</summary>
        private bool _initPosSet;

        #region Overrides
        protected override void OnEnabled()
        {
            if (_initPosSet)
            {
                // A zero duration places the object at the start immediately, so it reappears
                // undocked.
                TweenPosition.Begin(gameObject, 0, _initPosition);
            }
        }

        protected override void Bind()
        {
            // Uses the tween's current value as the home position, and starts both docked
            // positions from it so they keep its y and z.
            _initPosition = Tween.value;
            _leftPosition = _initPosition;
            _rightPosition = _initPosition;
            _initPosSet = true;

            TweenDirectionIndex = FindProperty<int>(Path);
            if (TweenDirectionIndex != null)
            {
                TweenDirectionIndex.OnChange += OnChange;
            }
        }

        protected override void Unbind()
        {
            // Cleared so that a later enable does not snap to a position from an earlier binding.
            _initPosSet = false;
            Unsubscribe(ref TweenDirectionIndex);
        }

        protected override void OnChange()
        {
            // Tweening an inactive object is skipped, and 0 means no movement.
            if (!gameObject.activeSelf || TweenDirectionIndex == 0)
            {
                return;
            }
            if (TweenDirectionIndex == null)
            {
                return;
            }

            // Only x is overwritten, so the docked positions share the home y and z.
            _leftPosition.x = -HorizontalShift;
            _rightPosition.x = HorizontalShift;

            // For example, a value of 1 tweens over 0.4 seconds to (220, home y, home z).
            switch (TweenDirectionIndex.Value)
            {
                case 1:
                    TweenPosition.Begin(gameObject, Duration, _rightPosition);
                    break;
                case 2:
                    TweenPosition.Begin(gameObject, Duration, _initPosition);
                    break;
                case 3:
                    TweenPosition.Begin(gameObject, Duration, _leftPosition);
                    break;
            }

            base.OnChange();
        }
        #endregion
    }
}
