/*
 * Applies one boolean to every GameObject in Targets. _currentIndex is stepped through the list so
 * that ActivityTarget returns each object in turn during the base call. Subclasses can invert the
 * value per index; the States variant does this with a parallel list of flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
	public class ActivityExternalMultiBinding : ActivityBaseBinding
	{
		public List<GameObject> Targets;

		private int _currentIndex = -1;
		protected override GameObject ActivityTarget
		{
			get
			{
				// Outside ApplyNewValue, _currentIndex is either -1, before any change, or 0.
				return Targets == null || Targets.Count == 0 || _currentIndex >= Targets.Count ? 
					null : Targets[_currentIndex];
			}
		}

		protected override void ApplyNewValue(bool newValue)
		{
			if (Targets == null || Targets.Count == 0) 
				return;

			_currentIndex = 0;
			while (_currentIndex < Targets.Count)
			{	
				// XOR with the per-index flag, so if newValue is true and the target's flag is
				// true, that target receives false.
				base.ApplyNewValue(newValue ^ NeedInvert(_currentIndex));
				_currentIndex++;
			} 
			_currentIndex = 0;
		}

		protected virtual bool NeedInvert(int index)
		{
			return false;
		}
	}

	public class ActivityExternalMultiBindingWithStates : ActivityExternalMultiBinding
	{
		public List<bool> States;

		protected override bool NeedInvert(int index)
		{
			// Indices without a matching entry in States are not inverted.
			if (index < 0 || States.Count <= index) return false;

			return States[index];
		}
	}
}
