/*
 * Maps a boolean property to a look and to input: true puts any StateController into Normal and
 * enables any Collider, while false sets Disabled and turns the Collider off. With Recursively
 * set, the same is applied depth-first to every descendant Transform.
 */
#region

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;
using StateController = Assets.Views.Base.Common.Buttons.StateController;
using ChangableState = Assets.Views.Base.Common.Buttons.ChangableState;

#endregion

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Disable HSV Binding")]
    public class DisableHsvBinding : BooleanBinding
    {
        #region Variables

        public bool Recursively;

        #endregion

      
        #region Overrides of BooleanBinding

        protected override void ApplyNewValue(bool newValue)
        {
            SetStateRecursively(transform, newValue, Recursively);
        }

        #endregion

        private static void SetStateRecursively(Transform target, bool newValue, bool recursively)
        {
            var settings = target.GetComponent<StateController>();
            // Unity's bool conversion also skips components that have been destroyed.
            if (settings)
            {
                settings.SetState(newValue ? ChangableState.Normal : ChangableState.Disabled);
            }

            var button = target.GetComponent<Collider>();
            if (button)
            {
                button.enabled = newValue;
            }

            if (recursively)
            {
                // Iterating a Transform yields its direct children; the recursive call passes true
                // so deeper levels are visited too.
                foreach (Transform t in target)
                {
                    SetStateRecursively(t, newValue, true);
                }
            }
        }
    }
}
