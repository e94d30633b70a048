/*
 * Uses a bound number as a list index. It scrolls VirtualLayoutBinding to that index, or else
 * selects it on VirtualLayoutOnCameraBinding, and one frame later advances the wizard from its
 * active step.
 */
using System.Collections;
using Assets.Views.Base.Common.Bindings.Geometry;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardReportsHelper : NumericBinding
	{
		public VirtualLayoutBinding VirtualLayoutBinding;
		public VirtualLayoutOnCameraBinding VirtualLayoutOnCameraBinding;
		
		protected override void ApplyNewValue(double val)
		{
			// The double is truncated to an int, so 2.9 becomes index 2.
			if (VirtualLayoutBinding != null)
				VirtualLayoutBinding.UpdatePositionExternaly((int)val);
			else
			{
				if (VirtualLayoutOnCameraBinding != null)
					VirtualLayoutOnCameraBinding.SelectedIndex((int)val);
			}

			StartCoroutine(MakeCallWithDelay());
		}

		private IEnumerator MakeCallWithDelay()
		{
			yield return null;
			SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
		}
	}
}
