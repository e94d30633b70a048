/*
 * Text binding that recalculates the anchors of the UIWidget on BackgroundContainer each time the
 * base class applies a new string to the label.
 */
using System;
using Assets.Views.NGUI.Extensions.Bindings.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Alert Text Binding")]
    public class AlertTextBinding : NguiTextBinding
    {

        public GameObject BackgroundContainer;

        private UIWidget _containerVWidget;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Awake throws if BackgroundContainer is unassigned. A container without a UIWidget
            // leaves the field null, and ApplyNewValue then skips re-anchoring.
            if (BackgroundContainer != null)
                _containerVWidget = BackgroundContainer.GetComponent<UIWidget>();
            else
                throw new InvalidOperationException("Alert lable parent container wasn't set");
        }

        protected override void ApplyNewValue(string newValue)
        {

            base.ApplyNewValue(newValue);

            if(_containerVWidget != null)
            _containerVWidget.UpdateAnchors();

        }
        
    }
}
