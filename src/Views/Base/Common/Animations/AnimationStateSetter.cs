/*
 * Adds state switching on top of AnimationPause. The base class plays a named state or sets a bool
 * parameter on every live animator. The generic class maps values of T to state or parameter names
 * through serialized StateKey arrays.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations {
	public class AnimationStateSetter : AnimationPause {
		protected virtual void SetState( string stateName ) {
			if ( string.IsNullOrEmpty( stateName ) ) {
				return;
			}
			foreach ( var animator in Animators ) {
				if ( animator ) {
					animator.Play( stateName );
				}
			}
		}

		protected virtual void SetStateParameter( string parameterName, bool paramValue ) {
			if ( string.IsNullOrEmpty( parameterName ) ) {
				return;
			}
			foreach ( var animator in Animators ) {
				if ( animator ) {
					animator.SetBool( parameterName, paramValue );
				}
			}
		}
	}

	[Serializable]
	public class StateKey<T> {
		public T State;
		public string Name;
	}

	public class AnimationStateSetter<T, TStateKey> : AnimationStateSetter, IStateSetter
		where TStateKey : StateKey<T> {
		public TStateKey[] AvailableStates;

		public TStateKey[] AvailableStateParams;

		void IStateSetter.SetState( int state ) {
			// The number is converted only if T defines it; otherwise an error is logged.
			// Enum.IsDefined requires T to be an enum type.
			if ( Enum.IsDefined( typeof(T), state ) ) {
				var stateObj = (T)Enum.ToObject( typeof(T), state );
				SetState( stateObj );
			} else
				Debug.LogError( "Enum not defined!" );
		}

		/// <summary>
		/// The first key whose State equals the value wins. If no key matches, nothing happens.
		/// </summary>
		public virtual void SetState( T state ) {
			foreach ( var stateKey in AvailableStates ) {
				if ( stateKey.State.Equals( state ) ) {
					SetState( stateKey.Name );
					return;
				}
			}
		}

		/// <summary>
		/// Every listed parameter is written: true for keys matching the state and false for all
		/// others. This lets the animator controller transition on its own.
		/// </summary>
		public virtual void SetStateDeferred( T state ) {
			foreach ( var stateKey in AvailableStateParams ) {
				SetStateParameter( stateKey.Name, stateKey.State.Equals( state ) );
			}
		}
	}
}
