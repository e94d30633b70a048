/*
 * Shifts the depth of the attached UIWidget, and of the UIWidgets nested beneath it, up or down by
 * FocusDeltaDepth whenever the bound boolean changes. ApplyNewValue picks the sign and stores it
 * in _depthDelta. SetDepth then walks the child transforms recursively and reads that shared field
 * at every level.
 */
using Assets.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Выстраиватель глубины виджетов согласно очереди.
    /// </summary>
    [AddComponentMenu("Braredex/Binding/Drop Manager Binding")]
    public class DropManagerBinding : BooleanBinding
    {
        private int _depthDelta;
        /// <summary>
        /// Насколько изменять глубину колайдера.
        /// </summary>
        public int FocusDeltaDepth = 6;

        public DropManagerBinding()
        {
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // True adds FocusDeltaDepth and false subtracts it.
            _depthDelta = !newValue ? -FocusDeltaDepth : FocusDeltaDepth;

            var widget = GetComponent<UIWidget>();
            // The shift is relative to the current depth, so repeated values keep adding up: with
            // the default of 6, a depth of 10 becomes 16 on true and returns to 10 on the next
            // false.
            widget.depth += _depthDelta;
            SetDepth(widget);
        }

        private void SetDepth(UIWidget widget)
        {
            foreach (Transform child in widget.transform)
            {
                var childWidget = child.GetComponent<UIWidget>();
                // A child without a UIWidget is skipped together with its whole subtree, because
                // the recursion only continues through widgets.
                if (childWidget == null)
                {
                    continue;
                }
                childWidget.depth += _depthDelta;
                SetDepth(childWidget);
            }
        }
    }
}
