/*
 * Sets a LineLayout's MinSize from the Sizes list, using the index the inherited multi-value
 * binding selects. Sizes becomes Values in OnAwake, and a missing layout throws there. SetNewValue
 * writes the chosen vector straight to the layout.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System;
    using System.Collections.Generic;

    using Assets.Views.Base.Common.Layouts;

    using UnityEngine;

    // Binding line layout min size by number of values in list binding element
    [AddComponentMenu("Braredex/Bindings/Multi Layout Min Size Binding")]
    public class MultiLayoutMinSizeBinding : MultiValueBinding<Vector2>
    {
        public List<Vector2> Sizes;

        public LineLayout Layout;

        protected override void OnAwake()
        {
            Values = Sizes;

            if (Layout == null)
                throw new NullReferenceException("LineLayout == null");
        }

        protected override void SetNewValue(Vector2 value)
        {
            if (Layout == null)
                return;

            Layout.MinSize = value;
        }
    }
}
