/*
 * Sets a UIWidget's color to the entry of Values chosen by the bound index or toggle property.
 */
using System;
using UnityEngine;
using Assets.Views.Base.Common.Binding.Core;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Widget Color Binding")]
    public class MultiWidgetColorBinding : MultiValueBinding<Color>
    {
        public UIWidget WidgetReceiver;

        /// <summary>
        /// Falls back to the UIWidget on the same GameObject when none is assigned, and throws if
        /// there is still none.
        /// </summary>
        protected override void OnAwake()
        {
            if (WidgetReceiver == null)
                WidgetReceiver = gameObject.GetComponent<UIWidget>();

            if (WidgetReceiver == null)
                throw new NullReferenceException("WidgetReceiver == null");
        }

        protected override void SetNewValue(Color color)
        {
            if (WidgetReceiver == null)
                return;

            WidgetReceiver.color = color;
        }
    }
}
