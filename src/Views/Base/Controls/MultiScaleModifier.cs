/*
 * Computes one scale ratio from Target alone and applies it to every widget in Targets and
 * DependentWidgets. A flag switches what GetWidgets yields, which also decides which widgets the
 * base class subscribes to for size changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Views.Base.Controls
{
    [ExecuteInEditMode]
    public class MultiScaleModifier : ScaleModifier
    {
        public List<UIWidget> Targets = new List<UIWidget>();
        public List<UIWidget> DependentWidgets = new List<UIWidget>();
        bool _useOnlyTarget;

        protected override void Refresh()
        {
            // While the flag is set GetWidgets yields only Target, so the minimum below is the
            // ratio of Target capped at 1; clearing the flag lets SetScale reach the listed
            // widgets.
            _useOnlyTarget = true;
            var value = 1.0f;
            foreach (var widget in GetWidgets())
            {
                var v = CalculateScaleValue(widget);
                value = value > v ? v : value;
            }
            ScaleValue = value;
            _useOnlyTarget = false;
            foreach (var widget in GetWidgets())
            {
                SetScale(widget);
            }
        }

        protected override IEnumerable<UIWidget> GetWidgets()
        {
            if (_useOnlyTarget)
            {
                yield return Target;
                yield break;
            }

            foreach (var target in Targets)
            {
                yield return target;
            }
            foreach (var widget in DependentWidgets)
            {
                yield return widget;
            }
        }
    }
}
