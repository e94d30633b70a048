/*
 * Moves one chosen anchor of a UIWidget between two absolute offsets from TargetObject as a bound
 * boolean changes. True applies Offset1 and false applies Offset2. Anchor picks the top, bottom,
 * left or right anchor. The widget defaults to the one on this object when none is assigned.
 * Nothing changes while either the widget or TargetObject is missing.
 */
using System;
using Assets.Views.Base.Common.Binding.UI;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Geometry
{
    [Serializable]
    [AddComponentMenu("Braredex/Binding/Widget Bottom Anchor Binding")]
    public class WidgetAnchorBinding : NguiBooleanBinding
    {
        public enum Side
        {
            Top = 1,
            Bottom = 2,
            Center = 3,
        };

        /// <summary>
        /// Offset1 is the anchor offset for a true value and Offset2 the offset for false.
        /// </summary>
        public int Offset1;
        public int Offset2;
        public GameObject TargetObject;

        public UIWidget Widget;
        public AnchorType Anchor;

        public enum AnchorType
        {
            TopAnchor, BottomAnchor, LeftAnchor, RightAnchor,
        };

        public Side AnchorSide = Side.Bottom;

        /// <summary>
        /// Looks up the widget on this object only when none was assigned in the inspector.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            if (Widget == null)
            {
                Widget = gameObject.GetComponent<UIWidget>();
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (Widget == null || TargetObject == null)
            {
                return;
            }
            SetAnchor(newValue);
        }

        /// <summary>
        /// Maps AnchorSide to SetToNearest weights: Bottom uses (0, 0, 1), Center uses (0, 1, 0)
        /// and Top uses (1, 0, 0). Other values leave the anchor point unchanged.
        /// </summary>
        private void SetSide(UIRect.AnchorPoint anchorPoint)
        {
            switch (AnchorSide)
            {
                case Side.Bottom:
                    anchorPoint.SetToNearest(0, 0, 1);
                    break;
                case Side.Center:
                    anchorPoint.SetToNearest(0, 1, 0);
                    break;
                case Side.Top:
                    anchorPoint.SetToNearest(1, 0, 0);
                    break;
            }
        }

        private void SetAnchor(bool newValue)
        {
            // Starts from the bottom anchor, so an Anchor value that matches no case falls back to
            // it.
            var anchor = Widget.bottomAnchor;
            switch (Anchor)
            {
                case AnchorType.TopAnchor:
                    anchor = Widget.topAnchor;
                    break;
                case AnchorType.BottomAnchor:
                    anchor = Widget.bottomAnchor;
                    break;
                case AnchorType.LeftAnchor:
                    anchor = Widget.leftAnchor;
                    break;
                case AnchorType.RightAnchor:
                    anchor = Widget.rightAnchor;
                    break;
            }

            // The anchor follows TargetObject's transform, and the boolean picks the offset: true
            // gives Offset1, false gives Offset2.
            anchor.target = TargetObject.transform;
            anchor.absolute = newValue ? Offset1 : Offset2;

            // Makes the widget recompute its rectangle from the new target and offset.
            Widget.UpdateAnchors();
        }

        /// <summary>
        /// Refreshes the anchors of every UIWidget under the given widget. Unity's
        /// GetComponentsInChildren includes the widget's own object.
        /// </summary>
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
