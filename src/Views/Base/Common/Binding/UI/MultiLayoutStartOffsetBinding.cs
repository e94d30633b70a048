/*
 * Sets a LineLayout's StartOffset from the StartOffsets list, using the index the inherited
 * multi-value binding selects. StartOffsets becomes Values in OnAwake, and a missing layout throws
 * there. SetNewValue writes the chosen vector straight to the layout.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.Views.Base.Common.Layouts;

    using UnityEngine;

    // Binding line layout start offset by number of values in list binding element
    [AddComponentMenu("Braredex/Bindings/Multi Layout Start Offset Binding")]
    public class MultiLayoutStartOffsetBinding : MultiValueBinding<Vector2>
    {
        public List<Vector2> StartOffsets;

        public LineLayout Layout;

        protected override void OnAwake()
        {
            Values = StartOffsets;

            if (Layout == null)
                throw new NullReferenceException("LineLayout == null");
        }

        protected override void SetNewValue(Vector2 value)
        {
            if (Layout == null)
                return;

            Layout.StartOffset = value;
        }
    }
}
