/*
 * Cycles random clips on this object's Animator. Each pass crossfades into a random clip by name
 * over 0.5 s, then waits the clip's length plus a random extra delay. The loop starts on enable
 * only when an enabled Animator exists, and ends if the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class AnimationRandom : MonoBehaviour {
		public float MinRandomValue;
		public float MaxRandomValue;
		public List<AnimationClip> Animations;

		private Animator animator;
		private AnimationClip currentClip;

		private void OnEnable() {
			animator = GetComponent<Animator>();
			if ( animator == null || !animator.enabled ) {
				Debug.LogWarning( name + " Missing animator." );
			} else {
				StartCoroutine( PlayAnimation() );
			}
		}

		private IEnumerator PlayAnimation() {
			while ( Animations.Count > 0 ) {
				// The integer Random.Range excludes its maximum, so every index from 0 to Count -
				// 1 can be picked.
				currentClip = Animations[Random.Range( 0, Animations.Count )];
				animator.CrossFade( currentClip.name, 0.5f );
				yield return new WaitForSeconds( currentClip.length + Random.Range( MinRandomValue, MaxRandomValue ) );
			}
		}
	}
}
