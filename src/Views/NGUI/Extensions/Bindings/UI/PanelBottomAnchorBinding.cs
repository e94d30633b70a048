/*
 * Switches the bottom anchor of the UIPanel on the same GameObject between two absolute offsets,
 * driven by a bound bool.
 */
using System;
using Assets.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Panel Bottom Anchor Binding")]
    public class PanelBottomAnchorBinding : BooleanBinding
    {
        public int Offset1;
        public int Offset2;
        
        public GameObject TargetObject;

        private UIPanel _uiPanel;
        
        protected override void OnAwake()
        {
            _uiPanel = gameObject.GetComponent<UIPanel>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_uiPanel == null || TargetObject == null)
            {
                // Without a panel or a TargetObject nothing changes, even if the panel already has
                // an anchor target.
                return;
            }

            // An existing anchor target is kept, so TargetObject is only a fallback.
            if (_uiPanel.bottomAnchor.target == null)
            {
                _uiPanel.bottomAnchor.target = TargetObject.transform;
            }

            // True selects Offset1 and false selects Offset2. UpdateAnchors applies the new offset
            // at once.
            _uiPanel.bottomAnchor.absolute = newValue ? Offset1 : Offset2;
            _uiPanel.UpdateAnchors();
        }
    }
}
