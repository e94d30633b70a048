/*
 * After the base loader creates Instance, OnModuleLoaded copies chosen layout settings from this
 * object's UIRect or UIWidget onto the instance's, with each inspector flag enabling one copy.
 * Anchors need a UIRect on both sides; depth, pivot and size need a UIWidget on both, and the
 * method returns before them otherwise.
 */
using UnityEngine;
using ModuleLoader = Assets.Views.Base.Common.Managing.ModuleLoader;

namespace Assets.Views.Base.Common.Misc.Managing 
{
	public class WidgetModuleLoader : ModuleLoader
	{
		public bool CopyAnchors;
		public bool UpdateDepth;
		public int DepthDelta;
		public bool UpdatePivot;
		public bool UpdateSizeAndAspectRatio;

		protected override void OnModuleLoaded()
		{
			UIRect prefabRect = GetComponent<UIRect>();
			UIRect instanceRect = Instance.GetComponent<UIRect>();

			UIWidget prefabWidget = prefabRect as UIWidget;
			UIWidget instanceWidget = instanceRect as UIWidget;

			if (!prefabRect || !instanceRect)
				return;

			if (CopyAnchors)
				PerformCopyAnchors(prefabRect, instanceRect);

			if (!prefabWidget || !instanceWidget)
				return;

			if (UpdateDepth)
				instanceWidget.depth = prefabWidget.depth + DepthDelta;

			if (UpdatePivot)
				instanceWidget.pivot = prefabWidget.pivot;

			if (UpdateSizeAndAspectRatio)
				CopySizeAndAspect(prefabWidget, instanceWidget);
		}

		private static void PerformCopyAnchors(UIRect from, UIRect to)
		{
			CopyAnchor(from.leftAnchor, to.leftAnchor);
			CopyAnchor(from.rightAnchor, to.rightAnchor);
			CopyAnchor(from.topAnchor, to.topAnchor);
			CopyAnchor(from.bottomAnchor, to.bottomAnchor);

			// The update mode and all four anchors are set first, so that ResetAndUpdateAnchors
			// applies the copied targets and offsets at once.
			to.updateAnchors = from.updateAnchors;
			to.ResetAndUpdateAnchors();
		}

		private static void CopyAnchor(UIRect.AnchorPoint from, UIRect.AnchorPoint to)
		{
			to.Set(from.target, from.relative, from.absolute);
		}

		private static void CopySizeAndAspect(UIWidget from, UIWidget to)
		{
			to.aspectRatio = from.aspectRatio;
			to.keepAspectRatio = from.keepAspectRatio;
			to.SetDimensions(from.width, from.height);
			// After resizing, the instance is placed at its parent's origin.
			to.transform.localPosition = Vector3.zero;
		}
	}
}
