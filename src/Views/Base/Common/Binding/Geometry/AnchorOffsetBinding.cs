/*
 * Writes a bound number into the absolute offset of the left or right anchor of the UIWidget on
 * this object, as TargetType selects.
 */
using System;
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Anchor Offset Binding")]
    public class AnchorOffsetBinding : NguiNumericBinding
    {
        public enum Target
        {
            RightAnchor,
            LeftAnchor,
        }

        public Target TargetType;
        
        protected override void ApplyNewValue(double newValue)
        {
            // The cast truncates toward zero: 12.9 becomes 12 and -3.7 becomes -3.
            var intValue = (int)newValue;
            var widget = transform.GetComponent<UIWidget>();
            switch (TargetType)
            {
                case Target.RightAnchor:
                    widget.rightAnchor.absolute = intValue;
                    break;
                case Target.LeftAnchor:
                    widget.leftAnchor.absolute = intValue; 
                    break;
            }
        }
    }
}
