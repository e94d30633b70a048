/*
 * Sets each initialized item's UIRect to update anchors in the chosen mode and anchors it to
 * AnchorTarget: horizontally, vertically, or not at all. AnchorTarget defaults to this transform,
 * and subclasses can override it or SetChildAnchors.
 */
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Initialization
{
	public class WidgetInitializationHelper : ItemPostInitHandler
	{
		public enum AnchorType
		{
			None,
			Horizontal,
			Vertical
		}

		public AnchorType Anchors;

		public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

		protected virtual Transform AnchorTarget
		{
			get
			{
				return transform;
			}
		}

		protected override void InitItem(GameObject go)
		{
			SetChildAnchors(go.GetComponent<UIRect>());
		}

		protected virtual void SetChildAnchors(UIRect rect)
		{
			// Items without a UIRect are skipped.
			if (!rect)
			{
				return;
			}

			rect.updateAnchors = AnchorUpdate;

			switch (Anchors)
			{
				// Horizontal anchoring makes the item follow the target's left and right edges
				// while its height stays free. Vertical anchoring does the reverse, and None
				// clears all four targets.
				case AnchorType.Horizontal:
					rect.topAnchor.target = null;
					rect.bottomAnchor.target = null;

					rect.leftAnchor.target = AnchorTarget;
					rect.rightAnchor.target = AnchorTarget;

					break;
				case AnchorType.Vertical:
					rect.topAnchor.target = AnchorTarget;
					rect.bottomAnchor.target = AnchorTarget;

					rect.leftAnchor.target = null;
					rect.rightAnchor.target = null;
					break;
				case AnchorType.None:
					rect.topAnchor.target = null;
					rect.bottomAnchor.target = null;
					rect.leftAnchor.target = null;
					rect.rightAnchor.target = null;
					break;
			}
            // Applies the new targets. Without this call, the rect keeps its previous anchor
            // setup.
            rect.ResetAnchors();
		}
	}
}
