/*
 * Turns single-touch gestures that start near a screen edge into form navigation: a swipe right
 * from the left edge opens the previous form, and a swipe down from the top edge closes the form
 * when UseVerticalSwipe is set. Update reads touches directly and calls OnPress. An edge press
 * starts a coroutine that feeds each frame's touch movement into OnDrag until release, and the
 * base class then judges the swipe.
 */
using System.Collections;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.Base.Common.Swipe
{
    public class SwipeFormController : SwipeController
    {
        public int ResponceSpaceInPercentage = 4;
        public bool UseVerticalSwipe;

        private float _height;
        private float _width;
        private float _responceSpace = 35f;
        private Vector2 _touchPosition;
        private Directions _touchBorder;
        private bool _isTouched;

        protected override void OnStarting()
        {
            var size = AppViewModel.Layers.GetRootSize(LayerId.Forms);
            _height = size.y;
            _width = size.x;
            // The edge band is a percentage of the forms layer width: a layer 1000 wide at 4
            // percent gives 40 units on every side.
            _responceSpace = _width * ResponceSpaceInPercentage / 100;
        }

        public void Update()
        {
            if (!FormsController.EnableFormAnimation)
            {
                return;
            }

            // Only a lone touch that is starting begins a gesture. The press ends when no touch
            // remains or the first touch ends or is cancelled.
            if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began)
            {
                _touchPosition = Input.GetTouch(0).position;
                OnPress(true);
            }
            else if (_isTouched)
            {
                if (Input.touchCount == 0 || Input.GetTouch(0).phase == TouchPhase.Ended
                    || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    OnPress(false);
                }
            }
        }

        public override void OnPress(bool isPressed)
        {
            _isTouched = isPressed;

            if (isPressed)
            {
                // Left and right are tested first, so corners count as side edges. Touch y grows
                // upward, so a low y is the bottom edge and a high y the top.
                if (_touchPosition.x < _responceSpace)
                {
                    _touchBorder = Directions.Left;
                }
                else if (_touchPosition.x > _width - _responceSpace)
                {
                    _touchBorder = Directions.Right;
                }
                else if (_touchPosition.y < _responceSpace)
                {
                    _touchBorder = Directions.Down;
                }
                else if (_touchPosition.y > _height - _responceSpace)
                {
                    _touchBorder = Directions.Up;
                }
                else
                {
                    // A touch away from the edges only resets the base state. No deltas are fed,
                    // so the release can't pass CanSwipe.
                    base.OnPress(true);
                    return;
                }

                Movement = _touchBorder == Directions.Left || _touchBorder == Directions.Right
                    ? Movements.Horizontal
                    : Movements.Vertical;

                // A slow drag must cover half the layer along its axis, for example more than 500
                // units on a 1000 wide layer; a flick within MinTimeResponseValue needs only 5.
                MinDistanceResponseValue = Movement == Movements.Horizontal ? _width / 2 : _height / 2;
                StartCoroutine(DragHandler());
            }

            base.OnPress(isPressed);
        }

        public virtual IEnumerator DragHandler()
        {
            while (_isTouched)
            {
                // The delta is the touch movement since the last frame, and the stored position
                // then moves to the new point.
                var delta = Input.GetTouch(0).position;
                var pos = delta;
                delta -= _touchPosition;
                _touchPosition = pos;
                OnDrag(delta);
                yield return new WaitForEndOfFrame();
            }
        }

        public override void OnSwiped(Directions direction)
        {
            if (direction == Directions.Down && _touchBorder == Directions.Up && UseVerticalSwipe)
            {
                AppViewModel.Forms.Close();
            }
            else if (direction == Directions.Right && _touchBorder == Directions.Left)
            {
                AppViewModel.Forms.OpenPrevious();
            }
        }
    }
}
