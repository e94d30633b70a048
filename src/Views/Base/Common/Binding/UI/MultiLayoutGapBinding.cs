/*
 * Sets a LayoutGap's Gap from the Gaps list, using the index the inherited multi-value binding
 * selects. OnAwake hands Gaps to Values and throws if no LayoutGap is assigned. SetNewValue writes
 * the chosen vector straight to the layout.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.Views.Base.Common.Layouts;

    using UnityEngine;

    // Binding layout gap by number of values in list binding element
    [AddComponentMenu("Braredex/Bindings/Multi Layout Gap Binding")]
    public class MultiLayoutGapBinding : MultiValueBinding<Vector2>
    {
        public List<Vector2> Gaps;

        public LayoutGap LayoutGap;

        protected override void OnAwake()
        {
            Values = Gaps;

            if (LayoutGap == null)
                throw new NullReferenceException("Layout Gap == null");
        }

        protected override void SetNewValue(Vector2 value)
        {
            if (LayoutGap == null)
                return;

            LayoutGap.Gap = value;
        }
    }
}
