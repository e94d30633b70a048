/*
 * Wizard popup that, one frame after enabling, tells its context whether the active wizard step is
 * one of IntroSteps and then asks it to set its text.
 */
using System.Collections;
using Assets.ViewModel.Base;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Views.Nords.Controls.Wizard2
{
    public class NordsWizardPopup2 : Popup<NordsWizardPopupContext2>
    {
        [WizardEnumsHelpers.WizardStepIdAsInt]
        public List<int> IntroSteps;

        public override PopupType Type
        {
            get { return PopupType.WizardPopup2; }
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            StartCoroutine(CheckStep());
        }

        private IEnumerator CheckStep()
        {
            // Waits one frame before reading the active step id, and sets Intro before calling
            // SetText.
            yield return null;

            Context.Intro.Set(IntroSteps.Contains(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId));
            Context.SetText();
        }
    }
}
