/*
 * Drives the wizard from a bound boolean. Whenever the active wizard step changes to one listed in
 * RunOnSteps while the bound value is false, it either cancels the wizard or makes an explicit
 * call for that step. With HandlePropertyChanges set, each new bound value runs the same check, so
 * a value turning false during a listed step also triggers the action.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Binding.UI;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class WizardBooleanHelper : NguiBooleanBinding
    {
        public Actions Action;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public List<int> RunOnSteps;

        public bool HandlePropertyChanges;

        /// <summary>
        /// Last value from ApplyNewValue; the action fires only while this is false.
        /// </summary>
        private bool _value;

        protected override void Bind()
        {
            base.Bind();

            // Step changes are followed only between Bind and Unbind, and Unbind skips the removal
            // when the manager instance is already null.
            SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged += HandleWizardStep;
        }

        protected override void Unbind()
        {
            base.Unbind();

            if(SingletonBehavior<WizardManager2>.Instance != null)
                SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged -= HandleWizardStep;
        }

        private void HandleWizardStep()
        {
            if (RunOnSteps.Contains(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId) && !_value)
            {
                switch (Action)
                {
                    case Actions.Cancel:
                        SingletonBehavior<WizardManager2>.Instance.CancelWizard(true);
                        break;
                    case Actions.ExplicitCall:
                        SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId);
                        break;
                }
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            _value = newValue;
            if (HandlePropertyChanges)
                HandleWizardStep();
        }

        public enum Actions
        {
            Cancel, ExplicitCall
        }
    }
}
