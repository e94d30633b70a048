/*
 * Sets a UIWidget's colour from each Color value passed to SetNewValue by the MultiValueBinding
 * base.
 */
using Assets.Views.Base.Common.Bindings.UI;
using UnityEngine;
using System;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Widget Color Binding")]
    public class MultiWidgetColorBinding : MultiValueBinding<Color>
    {
        public UIWidget WidgetReceiver;

        protected override void OnAwake()
        { 
            // An assigned WidgetReceiver field takes precedence, and a UIWidget on the same object
            // is used only when it is empty; if neither exists, Awake throws.
            if (WidgetReceiver == null)
            {
                WidgetReceiver = gameObject.GetComponent<UIWidget>();
            }

            if (WidgetReceiver == null)
            {
                throw new NullReferenceException("WidgetReceiver == null");
            }
        }

        protected override void SetNewValue(Color color)
        {
            if (WidgetReceiver == null)
            {
                return;
            }

            WidgetReceiver.color = color;
        }
    }
}
