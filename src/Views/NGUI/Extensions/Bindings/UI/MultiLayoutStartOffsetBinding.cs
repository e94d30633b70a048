/*
 * Writes each Vector2 handed to SetNewValue into a LineLayout's StartOffset, with the StartOffsets
 * list supplied as the base MultiValueBinding's Values.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.UI;
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;
using System;
namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Layout Start Offset Binding")]
    public class MultiLayoutStartOffsetBinding  : MultiValueBinding<Vector2>
    {
        public List<Vector2> StartOffsets; 
        public LineLayout Layout;
            
        protected override void OnAwake()
        {
            // Values is assigned before the check; the Layout field is not looked up on the
            // object, so it must be assigned in the inspector or Awake throws.
            Values = StartOffsets;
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

            Layout.StartOffset = value;
        }
    }
}
