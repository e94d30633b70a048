/*
 * Activates Target while the active wizard step is in RunOnSteps, and deactivates it when the step
 * is not listed or no wizard runs. Invert swaps the two states.
 */
using System;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardActivityStepClient : WizardStepClient
	{
		public GameObject Target;
		public Boolean    Invert;

		protected void Awake()
		{
			if (Target == null) {
				throw new System.Exception("WizardActivityStepClient. Target for activation required!");
			}
		}

		protected override void HandleWrongStep()
		{
			Apply(false);
		}

		protected override void RunImplementation(System.Action callback)
		{
			// The callback is not invoked, so this client never completes the step itself.
			Apply(true);
		}

		protected override void ProcessIfNoWizards()
		{
			Apply(false);
		}

		protected void Apply(bool value)
		{
			if (Target) {
				Target.SetActive(Invert ? !value : value);
			}
		}
	}
}
