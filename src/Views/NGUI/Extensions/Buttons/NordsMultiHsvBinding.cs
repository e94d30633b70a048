/*
 * Turns a bound numeric value into a preset index on a StateController, using this object's
 * controller when none is assigned.
 */
using System;
using Assets.Views.Base.Common.Bindings.Geometry;
using Assets.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	[AddComponentMenu("Braredex/NordsMultiHsvBinding")]
	public class NordsMultiHsvBinding : NumericBinding
	{
		public StateController Target;

		protected override void OnAwake()
		{
			base.OnAwake();
			if (!Target)
			{
				Target = GetComponent<StateController>();
			}
		}

		protected override void ApplyNewValue(double val)
		{
			// Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
			var index = Convert.ToInt32(val);
			Target.SetPreset(index);
		}
	}
}
