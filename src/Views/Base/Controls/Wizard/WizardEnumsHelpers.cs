/*
 * Defines two empty PropertyAttribute marker types for tagging integer fields.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
    public static class WizardEnumsHelpers
    {
        public class WizardIdAsIntAttribute : PropertyAttribute
        {
        }

        public class WizardStepIdAsIntAttribute : PropertyAttribute
        {
        }
    }
}
