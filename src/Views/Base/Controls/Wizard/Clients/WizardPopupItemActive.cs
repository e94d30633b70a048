/*
 * Shows Target while the wizard is on one of RunOnSteps and hides it on disable; it never calls
 * the step callback itself.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardPopupItemActive : WizardStepClient
	{
		public GameObject Target;

		protected override void RunImplementation(Action callback)
		{
			if (Target == null)
				return;
			
			Target.SetActive(true);
		}

		protected override void OnDisabled()
		{
			if (Target == null)
				return;

			Target.SetActive(false);
		}
	}
}
