/*
 * Anchors child widgets to SizeKeeper's transform when one is assigned, otherwise to this
 * transform; with a SizeKeeper, the anchors update only on start.
 */
using Assets.Views.Base.Common.Initialization;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Collections
{
    public class SwipeSourceBinding : WidgetInitializationHelper
    {
        public UIWidget SizeKeeper;

        protected override Transform AnchorTarget
        {
            get { return SizeKeeper == null ? transform : SizeKeeper.transform; }
        }

        protected override void SetChildAnchors(UIRect rect)
        {
            if (SizeKeeper != null)
            {
                AnchorUpdate = UIRect.AnchorUpdate.OnStart;
            }
            base.SetChildAnchors(rect);
        }
    }
}
