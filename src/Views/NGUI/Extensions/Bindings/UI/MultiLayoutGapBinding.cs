/*
 * Writes each Vector2 handed to SetNewValue into a LayoutGap's Gap, with the Gaps list supplied as
 * the base MultiValueBinding's Values.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.UI;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;
using System;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Layout Gap Binding")]
    public class MultiLayoutGapBinding : MultiValueBinding<Vector2>
    {
        public List<Vector2> Gaps; 
        public LayoutGap LayoutGap;
            
        protected override void OnAwake()
        { 
            // The LayoutGap field is not looked up on the object, so it must be assigned in the
            // inspector or Awake throws.
            Values = Gaps;
            if (LayoutGap == null)
            {
                throw new NullReferenceException("Layout Gap == null");
            }
        }

        protected override void SetNewValue(Vector2 value)
        {
            if (LayoutGap == null)
            {
                return;
            }

            LayoutGap.Gap = value;
        }
    }
}
