/*
 * Closes the wizard popup once the user has dragged a scroll view more than 100 units vertically
 * while a listed wizard step is active.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class WizardScrollHelper : MonoBehaviour
    {
        public ScrollView ScrollView;

        private float _totalOffset;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public List<int> RunOnSteps;

        protected void Awake()
        {
            if (ScrollView == null)
                throw new Exception("WizardScrollHelper. ScrollView required!");
        }

        protected void OnEnable()
        {
            ScrollView.OnRelativeMove += HadleDrag;
        }

        protected void OnDisable()
        {
            ScrollView.OnRelativeMove -= HadleDrag;
        }

        private void HadleDrag(Vector3 offset)
        {
            // Only the vertical part counts, added as absolute values; moves of 30, -40 and 35 sum
            // to 105 and close the popup on the third.
            _totalOffset += Math.Abs(offset.y);

            if (SingletonBehavior<WizardManager2>.Instance.HasActiveWizard == false || _totalOffset <= 100 ||
                RunOnSteps.Contains(SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId) == false)
                return;

            // The total is reset only here, so movement made while no wizard or an unlisted step
            // is active still counts toward the next close.
            _totalOffset = 0;
            SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
        }
    }
}
