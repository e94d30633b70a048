/*
 * Resets and updates the anchors of every listed UIRect on each source change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.BindingListeners
{
    public class WidgetMultiResetListener : BaseBindingListener
    {
        public List<UIRect> TargetRects;

        protected override void OnChange()
        {
            if (TargetRects == null || TargetRects.Count <= 0)
                return;

            // The Where filter skips entries that are unassigned or destroyed.
            foreach (var rect in TargetRects.Where(rect => rect)) {
                rect.ResetAndUpdateAnchors();
            }
        }
    }
}
