using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class AnimationRandomController : MonoBehaviour {
		[Serializable]
		public class RandomValue {
			public string Name;
			public int MinValue;
			public int MaxValue;
			public int CurrentValue;

			//if we want to get more random, we could use this array to change the probability of each possibility
			//for example, if we have an random integer between 1 and 5.
			//and we have an array with the following values {1, 1, 2, 1, 1}
			//we will have total {10}
			//then, the possibilities will be {1/10, 1/10, 2/10, 1/10, 1/10}
			//so, the value '3' will be 2 times more likely to be given
			public int[] RandomFactors;
		}

		[Serializable]
		public class PlayAnotherState {
			public string PlayAfter;
			public Animator Target;
			public string TargetState;
		}

		public Animator Animator;
		public bool Crossfade;
		public List<PlayAnotherState> PlayAnother;
		public List<RandomValue> RandomValues;

		[ContextMenu( "Apply Random Values" )]
		public void ApplyRandom() {
			if ( Animator == null || RandomValues == null || RandomValues.Count == 0 ) {
				return;
			}
			foreach ( var rValue in RandomValues ) {
				if ( rValue.RandomFactors != null && rValue.RandomFactors.Length > 0 ) {
					ApplyRandomFactor( rValue );
				} else {
					// Integer Range excludes MaxValue, so the result lies in [MinValue, MaxValue -
					// 1].
					rValue.CurrentValue = UnityEngine.Random.Range( rValue.MinValue, rValue.MaxValue );
					Animator.SetInteger( rValue.Name, rValue.CurrentValue );
				}
			}
		}

		/// <summary>
		/// Weighted pick of an index. Example: factors {1, 1, 2} give a sum of 4; a roll of 2 or 3
		/// selects index 2. The result is an index from zero, not offset by MinValue, and only the
		/// first MaxValue factors count.
		/// </summary>
		protected void ApplyRandomFactor( RandomValue randomValue ) {
			var probabilitySum = 0;
			int i;
			for ( i = 0; i < randomValue.RandomFactors.Length && i < randomValue.MaxValue; i++ ) {
				probabilitySum += randomValue.RandomFactors[i];
			}
			// When the sum is zero the roll never goes below a partial sum, so CurrentValue and
			// the animator stay unchanged.
			var randomFactor = UnityEngine.Random.Range( 0, probabilitySum );
			var partialSum = 0;
			for ( i = 0; i < randomValue.RandomFactors.Length && i < randomValue.MaxValue; i++ ) {
				partialSum += randomValue.RandomFactors[i];
				if ( partialSum <= randomFactor ) {
					continue;
				}
				randomValue.CurrentValue = i;
				Animator.SetInteger( randomValue.Name, randomValue.CurrentValue );
				break;
			}
		}

		/// <summary>
		/// Starts every configured target state registered to follow the given state.
		/// </summary>
		protected void AnimationStateStarted( string stateName ) {
			if ( Animator == null || PlayAnother == null || PlayAnother.Count == 0 ) {
				return;
			}
			var toPlay = PlayAnother.FindAll( pa => pa.PlayAfter == stateName );
			if ( toPlay.Count == 0 ) {
				Debug.LogError( "Cannot find 'PlayAnother' transition for state " + stateName, gameObject );
				return;
			}
			foreach ( var playAnotherState in toPlay ) {
				if ( playAnotherState.Target == null || string.IsNullOrEmpty( playAnotherState.TargetState ) ) {
					Debug.LogError( "'PlayAnother' item set incorrect, name = " + playAnotherState.PlayAfter, gameObject );
					// The first misconfigured entry stops the remaining entries from playing.
					break;
				}
				if ( Crossfade ) {
					playAnotherState.Target.CrossFade( playAnotherState.TargetState, 0.5f );
				} else {
					playAnotherState.Target.Play( playAnotherState.TargetState );
				}
			}
		}
	}
}
