/*
 * Switches a GameObject or Behaviour on when its wizard step runs, and off on a wrong step or when
 * there are no wizards; Invert swaps the two states.
 */
using System;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
    public class WizardActivityStepClient : WizardStepClient
    {
        public GameObject Target;
        public Component Component;
        public bool Invert;

        protected override void HandleWrongStep()
        {
            Apply(false);
        }

        protected override void RunImplementation(Action callback)
        {
            Apply(true);
        }

        protected override void ProcessIfNoWizards()
        {
            Apply(false);
        }

        /// <summary>
        /// Target takes priority over Component. A Component that is not a Behaviour cannot be
        /// toggled and ends at the warning, as does having neither set.
        /// </summary>
        protected void Apply(bool value)
        {
            if (Target)
            {
                Target.SetActive(!Invert ? value : !value);
                return;
            }

            if (Component)
            {
                var behaviour = Component as Behaviour;
                if (behaviour != null)
                {
                    behaviour.enabled = !Invert ? value : !value;
                    return;
                }
            }

            Debug.LogWarning("WizardActivityStepClient. No activity target was set!");
        }
    }
}
