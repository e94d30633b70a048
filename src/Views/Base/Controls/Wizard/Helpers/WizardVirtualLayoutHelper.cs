/*
 * Scrolls a virtual layout to a per-step offset and then advances the wizard. Offsets is indexed
 * by the active step's position in RunOnSteps, so the second listed step uses Offsets[1]. A step
 * with no offset entry does nothing.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.Wizard.Clients;
using Assets.Views.NGUI.Extensions.Bindings.UI;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardVirtualLayoutHelper : WizardStepClient
	{
		public VirtualLayoutBinding VirtualLayoutBinding;
		public System.Collections.Generic.List<int> Offsets;

		protected override void RunImplementation(Action callback)
		{
			if (ActiveStepIndex >= Offsets.Count)
				return;

			StartCoroutine(MakeCallWithDelay());
		}

		private IEnumerator MakeCallWithDelay()
		{
			yield return null;
			VirtualLayoutBinding.UpdatePositionExternaly(Offsets[ActiveStepIndex]);
			SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
		}
	}
}
