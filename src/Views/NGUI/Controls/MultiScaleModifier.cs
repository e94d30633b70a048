/*
 * Applies one shared scale to several widgets. Every target and dependent widget gets the smallest
 * fit ratio among all of them, capped at 1. GetWidgets feeds both this refresh and the base
 * class's size-change subscriptions, so resizing any listed widget rescales the whole group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    [ExecuteInEditMode]
    public class MultiScaleModifier : ScaleModifier
    {
        public List<UIWidget> Targets = new List<UIWidget>();
        public List<UIWidget> DependentWidgets = new List<UIWidget>();
        private bool _useOnlyTarget;

        #region Implementation of ScaleModifier

        protected override void Refresh()
        {
            _useOnlyTarget = true;

            // Starting at 1 keeps the result at or below MaxValue; ratios 0.8 and 1.3 give 0.8,
            // and null widgets count as 1.
            float minScale = 1;
            foreach (var widget in GetWidgets())
            {
                float scaleValue = CalculateScaleValue(widget);
                minScale = minScale > scaleValue ? scaleValue : minScale;
            }

            ScaleValue = minScale;
            _useOnlyTarget = false;
            foreach (var widget in GetWidgets())
            {
                SetScale(widget);
            }
        }
        protected override IEnumerable<UIWidget> GetWidgets()
        {
            foreach (var widget in Targets)
            {
                yield return widget;
            }
            foreach (var widget in DependentWidgets)
            {
                yield return widget;
            }
        }

        #endregion
    }
}
