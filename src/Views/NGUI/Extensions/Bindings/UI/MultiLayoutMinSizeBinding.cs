/*
 * Writes each Vector2 handed to SetNewValue into a LineLayout's MinSize, with the Sizes list
 * supplied as the base MultiValueBinding's Values.
 */
using System.Collections.Generic;
using Assets.Views.Base.Common.Bindings.UI;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;
using System;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Layout Min Size Binding")]
    public class MultiLayoutMinSizeBinding : MultiValueBinding<Vector2>
    {
        public List<Vector2> Sizes; 
        public LineLayout Layout;
            
        protected override void OnAwake()
        {
            // The Layout field is not looked up on the object, so it must be assigned in the
            // inspector or Awake throws.
            Values = Sizes;
            if (Layout == null)
            {
                throw new NullReferenceException("LineLayout == null");
            }
        }

        protected override void SetNewValue(Vector2 value)
        {
            if (Layout == null)
            {
                return;
            }

            Layout.MinSize = value;
        }
    }
}
