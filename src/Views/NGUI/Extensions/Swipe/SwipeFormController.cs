/*
 * Turns a one-finger touch that starts in a band along a screen edge into form navigation: a swipe
 * right that began at the left edge opens the previous form, and a swipe down that began at the
 * top edge closes the form when UseVerticalSwipe is set. Update polls the touch each frame and
 * calls OnPress. OnPress sorts the start point into an edge band and, for an edge touch, starts
 * DragHandler, which feeds per-frame deltas into OnDrag until release. A touch outside every band
 * goes straight to the base press handling with no drag coroutine. The band width stays 35 until
 * OnStarting replaces it.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe
{
	public class SwipeFormController : SwipeController
	{
		public bool UseVerticalSwipe;

		private float _height;

		private float _width;

		private Vector2 _touchPosition;

		private Directions _touchBorder;

		private bool _isTouched;

		/// <summary>
		/// Width of each edge band as a percentage of the forms root width.
		/// </summary>
		public int ResponceSpaceInPercentage = 4;

		private float _responceSpace = 35f;

		protected override void OnStarting()
		{
			Vector2 rootSize = AppViewModel.Layers.GetRootSize(LayerId.Forms);
			_height = rootSize.y;
			_width = rootSize.x;
			// Example: a root 1080 wide at 4 percent gives a band of 43.2 on every side; the top
			// and bottom bands are measured from the width too.
			_responceSpace = _width * (float)ResponceSpaceInPercentage / 100f;
		}

		public void Update()
		{
			// With form animation off, no touch is tracked at all.
			if (!FormsController.EnableFormAnimation)
			{
				return;
			}
			if (Input.touchCount == 1)
			{
				Touch touch = Input.GetTouch(0);
				// Only the Began phase starts a press; after that the press is tracked through
				// _isTouched.
				if (touch.phase == TouchPhase.Began)
				{
					_touchPosition = Input.GetTouch(0).position;
					OnPress(true);
					return;
				}
			}
			// The touch count is tested first, so GetTouch(0) is never called when no finger is
			// down.
			if (_isTouched && (Input.touchCount == 0 || Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled))
			{
				OnPress(false);
			}
		}

		public override void OnPress(bool isPressed)
		{
			_isTouched = isPressed;
			if (isPressed)
			{
				// Left and right are tested before down and up, so a touch in a corner counts as a
				// horizontal edge.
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
					base.OnPress(true);
					return;
				}
				Movement = (_touchBorder == Directions.Left || _touchBorder == Directions.Right) ? Movements.Horizontal : Movements.Vertical;
				// The drag must cover half the screen along its axis, e.g. 540 for a horizontal
				// swipe on a 1080-wide root.
				MinDistanceResponseValue = ((Movement != Movements.Horizontal) ? (_height / 2f) : (_width / 2f));
				StartCoroutine(DragHandler());
			}
			// For an edge touch the base sees the Movement and threshold set above; on release it
			// gets false.
			base.OnPress(isPressed);
		}

		public virtual IEnumerator DragHandler()
		{
			// Each pass turns the absolute touch position into the change since the last frame and
			// stores the new position, so the next delta is again relative; Update clears
			// _isTouched to end the loop.
			while (_isTouched)
			{
				Vector2 position = Input.GetTouch(0).position;
				Vector2 currentPosition = position;
				position -= _touchPosition;
				_touchPosition = currentPosition;
				OnDrag(position);
				yield return new WaitForEndOfFrame();
			}
		}

		public override void OnSwiped(Directions direction)
		{
			// Only Down and Right have an effect; other directions are ignored.
			switch (direction)
			{
			case Directions.Down:
				if (_touchBorder == Directions.Up && UseVerticalSwipe)
				{
					AppViewModel.Forms.Close();
				}
				break;
			case Directions.Right:
				if (_touchBorder == Directions.Left)
				{
					AppViewModel.Forms.OpenPrevious();
				}
				break;
			}
		}
	}
}
