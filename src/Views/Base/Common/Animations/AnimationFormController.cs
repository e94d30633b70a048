/*
 * Drives page transitions for forms. Opening or closing a form picks a move direction: horizontal
 * moves run the subclass's Animation coroutine, and vertical moves slide the camera viewport
 * through CameraAnimationController. Completion callbacks pile up in _onFinished and all fire
 * together when OnFinishAnim runs, followed by MovingCompleted. Horizontal moves depend on the
 * Animation coroutine calling OnFinishAnim, because nothing else in this class does so for them.
 * _currentPosition tracks the logical page offset in steps of Sides.x and is handed to each opened
 * form.
 */
using System;
using System.Collections;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public abstract class AnimationFormController : MonoBehaviour, IAnimationFormController {
		#region Fields and Properties

		/// <summary>
		/// This is the target local position of the current move. It is used to snap the object
		/// into place when a new open interrupts a running move.
		/// </summary>
		protected Vector3 EndPosition;
		protected CameraAnimationController CameraAnimation;
		protected Vector2 Sides;
		private Vector2 _currentPosition = Vector2.zero;

		protected abstract float Duration { get; }

		#endregion

		#region Events

		private bool _isMoving;
		public event Action MovingCompleted;
		private Action _onFinished;

		#endregion

		#region Public methods

		/// <summary>
		/// For example, with Sides.x = 800, two NextPage opens move _currentPosition.x from 0 to
		/// 800 to 1600, PrevPage steps back by 800, and Clean resets it to 0.
		/// </summary>
		public void AnimateOpenForm( IAnimatedForm form, FormOpenMethod method, Action onOpened = null ) {
			var direction = GetDirection( method );
			switch ( method ) {
			case FormOpenMethod.Clean:
				_currentPosition = Vector2.zero;
				break;
			case FormOpenMethod.NextPage:
				_currentPosition.x += Sides.x;
				break;
			case FormOpenMethod.PrevPage:
				_currentPosition.x -= Sides.x;
				break;
			}
			var formView = (IAnimatedFormView)form;
			formView.SetSides( _currentPosition, Sides );
			formView.StartAnimation();
			// An interrupted move is settled before starting the new one. ForceStop drops the
			// camera's end action, but callbacks already queued in _onFinished stay and fire when
			// the new move finishes.
			if ( _isMoving ) {
				CameraAnimation.ForceStop();
				gameObject.transform.localPosition = EndPosition;
			}
			// The += accumulates callbacks. Each form's EndAnimation runs only after the next
			// OnFinishAnim.
			_onFinished += () => {
				if ( onOpened != null ) {
					onOpened();
				}
				formView.EndAnimation();
			};
			Move( direction );
		}

		public void AnimateCloseForm( IAnimatedForm form, FormOpenMethod method, Action onClosed = null ) {
			var formView = (IAnimatedFormView)form;
			formView.StartAnimation();
			_onFinished += () => {
				if ( onClosed != null ) {
					onClosed();
				}
				formView.EndAnimation();
			};
			// Only the Clean method starts a move on close; for other methods the callback waits
			// for the next move to finish.
			if ( method != FormOpenMethod.Clean ) {
				return;
			}
			// For Clean, closing maps to MoveDown, which slides the camera down.
			var direction = GetDirection( method, false );
			
			Move( direction );
		}

		/// <summary>
		/// EndPosition starts at the current local position and shifts by one Sides.x for
		/// horizontal moves. MoveUp zeroes the position and resets the camera, while MoveDown
		/// refreshes the camera position. Horizontal moves also queue a camera position refresh for
		/// when they finish. Any other direction, including None, slides the camera up; anything
		/// but MoveDown goes up.
		/// </summary>
		public void Move( Methods direction ) {
			_isMoving = true;
			EndPosition = gameObject.transform.localPosition;
			switch ( direction ) {
			case Methods.MoveUp:
				EndPosition = gameObject.transform.localPosition = Vector3.zero;
				CameraAnimation.Reset();
				break;
			case Methods.MoveLeft:
				EndPosition.x -= Sides.x;
				break;
			case Methods.MoveRight:
				EndPosition.x += Sides.x;
				break;
			case Methods.MoveDown:
				CameraAnimation.UpdatePosition();
				break;
			}
			if ( direction == Methods.MoveLeft || direction == Methods.MoveRight ) {
				_onFinished += CameraAnimation.UpdatePosition;
				StartCoroutine( Animation() );
			} else {
				CameraAnimation.Move( direction != Methods.MoveDown ? CameraAnimationController.MoveDirections.Up : CameraAnimationController.MoveDirections.Down, Duration, OnFinishAnim );
			}
		}

		public abstract void SetClickActive( bool value );

		#endregion

		#region Private methods

		/// <summary>
		/// PrevPage yields MoveLeft for both open and close. NextPage yields MoveRight only on
		/// open. Unlisted methods return None.
		/// </summary>
		private static Methods GetDirection( FormOpenMethod method, bool isOpen = true ) {
			var direction = Methods.None;
			switch ( method ) {
			case FormOpenMethod.Clean:
				direction = isOpen ? Methods.MoveUp : Methods.MoveDown;
				break;
			case FormOpenMethod.NextPage:
				if ( isOpen ) {
					direction = Methods.MoveRight; 
				}
				break;
			case FormOpenMethod.PrevPage:
				direction = Methods.MoveLeft;
				break;
			}
			return direction;
		}

		/// <summary>
		/// The queue is swapped out before invoking it, so callbacks added while it runs wait for
		/// the next move instead of running now or being wiped.
		/// </summary>
		protected void OnFinishAnim() {
			_isMoving = false;
			var tempAction = _onFinished;
			_onFinished = null;
			if ( tempAction != null ) {
				tempAction();
			}
			if ( MovingCompleted != null ) {
				MovingCompleted();
			}
		}

		protected abstract IEnumerator Animation();

		#endregion

		public enum Methods {
			MoveDown,
			MoveUp,
			MoveLeft,
			MoveRight,
			None
		}
	}
}
