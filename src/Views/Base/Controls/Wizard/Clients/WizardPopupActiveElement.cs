/*
 * Wizard step client that, when its step runs, marks itself ready and, unless AllowOnlyClick is
 * set, points NordsWizardPopup at Target. A later click, unless DenyClick is set, reports the
 * active step to WizardManager once.
 */
using System;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Nords.Controls.Wizard;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
    public class WizardPopupActiveElement : WizardStepClient
    {
        public GameObject Target;
        public bool AllowOnlyClick;
        public bool DenyClick;
        private bool _targetSet;

        protected override void OnDisabled()
        {
            _targetSet = false;
        }

        protected void OnClick()
        {
            if (DenyClick)
                return;

            if (!_targetSet)
                return;

            WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
            // Cleared so repeated clicks report only once per run; OnDisabled clears it as well.
            _targetSet = false;
        }

        protected override void RunImplementation(Action callback)
        {
            _targetSet = true;

            if (AllowOnlyClick)
                return;

            NordsWizardPopup.SetTarget(Target, Vector3.zero, 1.0f);
        }
    }
}
