/*
 * Slides the camera viewport vertically. Move starts a coroutine that advances a curve input every
 * frame and applies Curve.Evaluate as the viewport's y. It stops once the rect reaches 0 going up
 * or -1 going down, then runs the optional end action and snaps to the target. ForceStop cancels
 * the move, drops the end action and jumps to the last target. Reset restores the camera position
 * captured in Initialize.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class CameraAnimationController : BaseCameraViewportController {
		public enum MoveDirections {
			Up,
			Down
		}

		private float _endValue;
		public AnimationCurve Curve;

		private Vector2 _startPosition;
		private Action _endAction;
		private Coroutine _moving;

		public void Reset() {
			CurrentCamera.orthographicSize = 1;
			CameraPosition = _startPosition;
		}

		public void UpdatePosition() {
			CameraPosition = CurrentCamera.transform.position;
		}

		public void Move( MoveDirections direction, float time, Action endAction = null ) {
			_endAction = endAction;
			_moving = StartCoroutine( Moving( direction, time ) );
		}

		/// <summary>
		/// This snaps to the _endValue of the interrupted move and leaves the end action uncalled.
		/// </summary>
		public void ForceStop() {
			_endAction = null;
			if ( _moving != null ) {
				StopCoroutine( _moving );
				_moving = null;
			}
			ChangeViewportRect( 0, _endValue );
			CurrentCamera.orthographicSize = 1;
		}

		protected override void Initialize() {
			base.Initialize();
			_startPosition = CameraPosition;
			if ( Curve == null ) {
				Debug.LogError( "AnimationCurve not found" );
			}
		}

		private IEnumerator Moving( MoveDirections direction, float time ) {
			CurrentCamera.orthographicSize = 1;
			// Up moves the curve input from -1 towards 0, ending at viewport y 0. Down moves it
			// from 0 towards -1, ending at y -1.
			_endValue = direction == MoveDirections.Down ? -1 : 0; 
			float y = direction == MoveDirections.Down ? 0 : -1;
			int displacement = direction == MoveDirections.Down ? -1 : 1;
			ChangeViewportRect( 0, y );

			yield return null;
			yield return null;
			while ( true ) {
				if ( direction == MoveDirections.Up ) {
					var rect = CurrentCamera.rect;
					if ( rect.y >= _endValue ) {
						break;
					}
				} else if ( CurrentCamera.rect.y <= _endValue ) {
					break;
				}
				// For example, with time 0.5 s at 60 fps, y changes by about 0.033 per frame,
				// roughly 30 frames for the full range. The loop ends on the evaluated rect value,
				// not on y itself.
				y += displacement * Time.deltaTime / time;
				ChangeViewportRect( 0, Curve.Evaluate( y ) );
				yield return null;
			}
			// The end action runs before the final snap to _endValue.
			if ( _endAction != null ) {
				_endAction();
			}
			ChangeViewportRect( 0, _endValue );
			CurrentCamera.orthographicSize = 1;
		}
	}
}
