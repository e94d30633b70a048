/*
 * Cancels or advances the wizard when it is on a listed step while the bound boolean is false. The
 * check runs on every step change once bound. With HandlePropertyChanges set, it also runs on each
 * new bound value; a true value blocks it.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public class WizardBooleanHelper : BooleanBinding
	{
		public enum Actions
		{
			Cancel,
			ExplicitCall
		}

		public Actions Action;

		[WizardEnumsHelpers.WizardStepIdAsInt] public List<int> RunOnSteps;
		public bool HandlePropertyChanges;

		private bool _value;

		protected override void Bind()
		{
			base.Bind();

			SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged += HandleWizardStep;
		}

		protected override void Unbind()
		{
			base.Unbind();

			if (SingletonBehavior<WizardManager>.Instance != null)
				SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged -= HandleWizardStep;
		}

		private void HandleWizardStep()
		{
			if (!RunOnSteps.Contains(SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId) || _value)
				return;

			switch (Action)
			{
				case Actions.Cancel:
					SingletonBehavior<WizardManager>.Instance.CancelWizard();
					break;
				case Actions.ExplicitCall:
					SingletonBehavior<WizardManager>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager>.Instance
						.ActiveWizardStepId);
					break;
			}
		}

		protected override void ApplyNewValue(bool newValue)
		{
			// For example, on a listed step, a value that turns false with HandlePropertyChanges
			// set fires Action at once. Without that flag, only a later step change onto a listed
			// step fires it.
			_value = newValue;
			if (HandlePropertyChanges)
				HandleWizardStep();
		}
	}
}
