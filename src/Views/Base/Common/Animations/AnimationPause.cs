/*
 * Snapshots each animator's layer-0 state and normalized time when the component is about to be
 * disabled or is paused. It replays that state at that time on enable or Play, so animations
 * resume where they stopped. Snapshots are keyed by animator and discarded after each restore.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class AnimationPause : ActivatingPreEventBehaviour {
		public Animator[] Animators;

		private class AnimPauseState {
			public int Hash;
			public float NormalizedTime;
		}

		private readonly Dictionary<Animator, AnimPauseState> _currentPausedStates = new Dictionary<Animator, AnimPauseState>();

		protected virtual void OnEnable() {
			RestoreAnimState();
		}

		protected override void OnPreDisabling() {
			SaveAnimState();
		}

		[ContextMenu( "Pause" )]
		public void Pause() {
			SaveAnimState();
			foreach ( var animator in Animators ) {
				animator.enabled = false;
			}
		}

		public virtual void SaveAnimState() {
			foreach ( var animator in Animators ) {
				// Destroyed or unassigned animators compare as false and are skipped, so they get
				// no snapshot.
				if ( !animator ) {
					continue;
				}
				var currentState = animator.GetCurrentAnimatorStateInfo( 0 );
				_currentPausedStates[animator] = new AnimPauseState { Hash = currentState.fullPathHash, NormalizedTime = currentState.normalizedTime };
			}
		}

		[ContextMenu( "Play" )]
		public void Play() {
			foreach ( var animator in Animators ) {
				animator.enabled = true;
			}
			RestoreAnimState();
		}

		public virtual void RestoreAnimState() {
			// Only animators that still exist are replayed. Clearing the dictionary afterwards
			// means an enable without a prior save restores nothing.
			foreach ( var stateToPause in _currentPausedStates ) {
				if ( stateToPause.Key ) {
					stateToPause.Key.Play( stateToPause.Value.Hash, 0, stateToPause.Value.NormalizedTime );
				}
			}
			_currentPausedStates.Clear();
		}
	}
}
