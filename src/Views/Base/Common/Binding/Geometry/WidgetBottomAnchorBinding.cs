/*
 * On each bound boolean, points all four anchors of this object's UIWidget at TargetObject and
 * snaps the bottom anchor to the side chosen by `side`. It sets that anchor's absolute offset to
 * Offset1 for true or Offset2 for false. Then it resets and updates the anchors of the widget and
 * of every widget beneath it. The widget is found once in OnAwake, and nothing happens while it or
 * TargetObject is missing.
 */
using System;
using Assets.Views.Base.Common.Binding.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Widget Bottom Anchor Binding")]
    public class WidgetBottomAnchorBinding : NguiBooleanBinding
    {
        #region Fields
        public enum Side
        {
            Top=1,
            Bottom=2,
            Center=3,
        };
        public int Offset1;
        public int Offset2;
        public GameObject TargetObject;
        /// <summary>
        /// Here Top snaps with weights (0, 0, 1) and Bottom with (1, 0, 0), the reverse of the
        /// mapping in WidgetAnchorBinding.
        /// </summary>
        public Side side = Side.Top;
        #endregion

        private UIWidget _uiWidget;

        protected override void OnAwake()
        {
            base.OnAwake();
            _uiWidget = gameObject.GetComponent<UIWidget>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_uiWidget == null || TargetObject == null)
            {
                return;
            }
            
            // All four anchors share one target, so the whole rectangle is laid out relative to
            // TargetObject.
            _uiWidget.topAnchor.target = TargetObject.transform;
            _uiWidget.bottomAnchor.target = TargetObject.transform;
            _uiWidget.leftAnchor.target = TargetObject.transform;
            _uiWidget.rightAnchor.target = TargetObject.transform;

            SetSide();
            // Written after SetSide, so Offset1 or Offset2 is the final absolute value of the
            // bottom anchor.
            _uiWidget.bottomAnchor.absolute = (newValue) ? Offset1 : Offset2;

            // ResetAnchors makes the widget take up the new targets before UpdateAnchors
            // repositions it. Child widgets are then refreshed so they follow the moved parent.
            _uiWidget.ResetAnchors();
            _uiWidget.UpdateAnchors();
            UpdateWidgetAnchors(_uiWidget);
        }
        private void SetSide()
        {
            switch (side)
            {
                case Side.Top:
                    _uiWidget.bottomAnchor.SetToNearest(0, 0, 1);
                    break;
                case Side.Center:
                    _uiWidget.bottomAnchor.SetToNearest(0, 1, 0);
                    break;
                case Side.Bottom:
                    _uiWidget.bottomAnchor.SetToNearest(1, 0, 0);
                    break;
            }
        }

        private void UpdateWidgetAnchors(UIWidget currWidget)
        {
            var widgets = currWidget.GetComponentsInChildren<UIWidget>();
            if (widgets == null)
            {
                return;
            }
            foreach (var widget in widgets)
            {
                widget.UpdateAnchors();
            }
        }
    }
}
