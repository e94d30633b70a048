/*
 * Keeps a set of wizard steps stored as integers and notifies listeners when a step is added, with
 * an optional target slot carried alongside. SetStep adds the step and then raises
 * OnStepActiveElementChanged. RemoveLastStep removes a step without raising it.
 */
using System;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Controls.Wizard {
    public class WizardUImanager {
        #region Properties
        readonly HashSet<int> _uniqueSteps = new HashSet<int>();
        public int? TargetSlot { get; set; }

        public bool GetLastStep(WizardStep step) {
            // Reports only whether the step is in the set, regardless of the order in which steps
            // were added.
            return _uniqueSteps.Count > 0 && _uniqueSteps.Contains((int)step);
        }

        public void RemoveLastStep(WizardStep step) {
            _uniqueSteps.Remove((int)step);
        }

        public void SetStep(WizardStep step) {
            // Adding a step that is already present leaves the set unchanged but still raises the
            // event.
            _uniqueSteps.Add((int)step);
            RequestLastStepElement();
        }

        public void RequestLastStepElement() {
            if (null != OnStepActiveElementChanged)
                OnStepActiveElementChanged();
        }

        public event Action OnStepActiveElementChanged;

        #endregion
    }
}
