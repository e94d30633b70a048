/*
 * Abstract component contract for switching by preset index or ChangableState, with variants that
 * force tweening; only subclasses can set State and CurrentPresetIndex.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
{
	public abstract class StateController : MonoBehaviour
	{
		public ChangableState State {get; protected set;}
		public int CurrentPresetIndex { get; protected set;}

		public abstract void Execute();

		public abstract void SetPreset(int index);

		public abstract void SetState(ChangableState state);

		public abstract void SetPresetAndForceTweenState(int index, bool tween);

		public abstract void SetStateAndForceTweenState(ChangableState state, bool tweenHsv);
	}
}
