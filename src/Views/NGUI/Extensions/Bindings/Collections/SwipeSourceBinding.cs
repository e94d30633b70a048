/*
 * Points child widget anchors at SizeKeeper's transform when one is assigned, and at this object
 * otherwise; with a SizeKeeper it also switches anchor updates to run only on start.
 */
using Assets.Views.NGUI.Extensions.Initialization;
using UnityEngine;

 namespace Assets.Views.NGUI.Extensions.Bindings.Collections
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
