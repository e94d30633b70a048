/*
 * Gives each step index a stored scroll position. When the step runs, it waits one frame, scrolls
 * the virtual layout to Offsets[ActiveStepIndex] and makes an explicit wizard call for the active
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Views.Base.Common.Binding.UI;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Nords.Controls.Wizard2.Clients;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class WizardVirtualLayoutHelper : WizardStepClient
    {
        public VirtualLayoutBinding VirtualLayoutBinding;
        public List<int> Offsets;

        protected override void RunImplementation(Action callback)
        {
            // An index past the end of the list does nothing; e.g. with three offsets, only
            // indexes 0 to 2 scroll.
            if (ActiveStepIndex >= Offsets.Count)
                return;

            StartCoroutine(MakeCallWithDelay());
        }

        private IEnumerator MakeCallWithDelay()
        {
            yield return null;
            VirtualLayoutBinding.UpdatePositionExternaly(Offsets[ActiveStepIndex]);
            SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId);
        }
    }
}
