/*
 * Scrolls a virtual layout to the bound number and, one frame later, makes an explicit wizard call
 * for the active step.
 */
using System.Collections;
using Assets.Views.Base.Common.Binding.Geometry;
using Assets.Views.Base.Common.Binding.UI;
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class WizardReportsHelper : NguiNumericBinding
    {
        public VirtualLayoutBinding VirtualLayoutBinding;

        protected override void ApplyNewValue(double val)
        {
            // The double is truncated toward zero, so 3.7 scrolls to 3.
            VirtualLayoutBinding.UpdatePositionExternaly((int)val);
            StartCoroutine(MakeCallWithDelay());
        }

        private IEnumerator MakeCallWithDelay()
        {
            yield return null;
            SingletonBehavior<WizardManager2>.Instance.MakeExplicitCall(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId);
        }
    }
}
