/*
 * Wizard client that reacts only to the steps listed in RunOnSteps. On each step change it finds
 * the active step's position in that list. If found, it runs RunImplementation with a callback
 * that completes the step; if not, it calls HandleWrongStep. With no wizard or a negative step id,
 * it first calls ProcessIfNoWizards and then still does the lookup.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardStepClient : WizardClient
	{
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> RunOnSteps;

		protected int ActiveStepIndex;

		protected sealed override void WizardChanged()
		{
			// An empty list makes the client do nothing, including the no-wizard handling.
			if (RunOnSteps.Count == 0) {
				return;
			}

			if (!SingletonBehavior<WizardManager2>.Instance.HasActiveWizard || SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId < 0) {
				ProcessIfNoWizards();
			}

			// Example: RunOnSteps [10, 12] with active step 12 gives index 1. Step 11 gives -1, so
			// HandleWrongStep runs and nothing else happens.
			ActiveStepIndex = RunOnSteps.IndexOf(SingletonBehavior< WizardManager2 >.Instance.ActiveWizardStepId);
			if (ActiveStepIndex < 0) {
				HandleWrongStep();
				return;
			}

			RunImplementation(OnRunFinished);
		}

		protected sealed override void Subscribe()
		{
			SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged += WizardChanged;
		}

		protected sealed override void Unsubscribe()
		{
			SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged -= WizardChanged;
		}

		protected virtual void HandleWrongStep()
		{}

		protected virtual void ProcessIfNoWizards()
		{}

		private void OnRunFinished()
		{
			SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior< WizardManager2 >.Instance.ActiveWizardStepId);
		}

		protected virtual void RunImplementation(Action callback)
		{
			// By default the step completes at once. Overrides that skip the callback leave the
			// step to be completed elsewhere.
			callback();
		}
	}
}
