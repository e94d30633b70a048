/*
 * Re-anchors each assigned UIRect in TargetRects whenever a watched source reports a change,
 * skipping null or destroyed entries; a null or empty list does nothing.
 */
using System.Linq;
using System.Collections.Generic;

namespace Assets.Views.Base.Common.BindingListeners
{
    public class WidgetMultiResetListener : BaseBindingListener
    {
        public List<UIRect> TargetRects;

        protected override void OnChange()
        {
            if (this.TargetRects == null || this.TargetRects.Count <= 0)
            {
                return;
            }

            foreach (var rect in this.TargetRects.Where(rect => rect))
            {
                rect.ResetAndUpdateAnchors();
            }
        }
    }
}
