/*
 * Pulses a bool parameter on this object's Animator in a loop. While it is false, the loop waits a
 * random MinRandomValue to MaxRandomValue seconds and then sets it true. While it is true, it
 * waits one second and then clears it. The loop starts on enable only with an enabled Animator and
 * runs while the Animator exists.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class AnimationTimer : MonoBehaviour {
		public float MinRandomValue;
		public float MaxRandomValue;
		public string BoolName;

		private Animator _animator;

		protected void OnEnable() {
			_animator = GetComponent<Animator>();
			if ( _animator == null || !_animator.enabled ) {
				Debug.LogWarning( name + " Missing animator." );
			} else {
				StartCoroutine( AnimTimer() );
			}
		}

		private IEnumerator AnimTimer() {
			while ( _animator != null ) {
				if ( _animator.GetBool( BoolName ) ) {
					yield return new WaitForSeconds( 1f );
					_animator.SetBool( BoolName, false );
				} else {
					yield return new WaitForSeconds( Random.Range( MinRandomValue, MaxRandomValue ) );
					_animator.SetBool( BoolName, true );
				}
			}
		}
	}
}
