/*
 * Base for components that act on listed wizard steps. On each step change, the active step id is
 * looked up in RunOnSteps and its position is stored in ActiveStepIndex for subclasses.
 * RunImplementation then runs with a callback that advances the wizard. Unlisted steps go to
 * HandleWrongStep instead.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
	public class WizardStepClient : WizardClient
	{
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public List<int> RunOnSteps;

		protected int ActiveStepIndex;

		protected sealed override void WizardChanged()
		{
			// An empty RunOnSteps makes the client ignore every step change.
			if (RunOnSteps.Count == 0)
				return;

			if (!SingletonBehavior<WizardManager>.Instance.HasActiveWizard || SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId < 0)
				ProcessIfNoWizards();
			
			ActiveStepIndex = RunOnSteps.IndexOf(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
			
			if (ActiveStepIndex < 0)
			{
				HandleWrongStep();
				return;
			}

			RunImplementation(OnRunFinished);
		}
		
		protected sealed override void Subscribe()
		{
			SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged += WizardChanged;
		}

		protected sealed override void Unsubscribe()
		{
			SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged -= WizardChanged;
		}

		protected virtual void HandleWrongStep() {}
		
		protected virtual void ProcessIfNoWizards() {}

		private void OnRunFinished()
		{
			SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId);
		}

		protected virtual void RunImplementation(Action callback)
		{
			// By default the step completes at once; an override that never calls callback leaves
			// the advance to other code.
			callback();
		}
	}
}
