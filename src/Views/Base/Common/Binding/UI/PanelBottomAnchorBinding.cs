/*
 * Moves the bottom anchor of the UIPanel on this object between two absolute offsets, chosen by a
 * bound flag: true uses Offset1 and false uses Offset2. The panel's anchors are then recalculated.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Panel Bottom Anchor Binding")]
    public class PanelBottomAnchorBinding : NguiBooleanBinding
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
                return;

            // The target is set only when none is assigned, so an anchor target set in the
            // inspector is kept.
            if (_uiPanel.bottomAnchor.target == null)
            {
                _uiPanel.bottomAnchor.target = TargetObject.transform;
            }

            _uiPanel.bottomAnchor.absolute = newValue ? Offset1 : Offset2;
            _uiPanel.UpdateAnchors();
        }
    }
}
