/*
 * A ModuleLoader that, after the module is added, aligns the instance's NGUI rect with the
 * loader's own rect. Anchor copying needs a UIRect on both objects. Depth, pivot and size copying
 * also need both to be UIWidgets. Each step is enabled by its own flag.
 */
namespace Assets.Views.Base.Common.Managing
{
    using UnityEngine;

    public class WidgetModuleLoader : ModuleLoader
    {
        public bool CopyAnchors;
        public bool UpdateDepth;
        public int DepthDelta;
        public bool UpdatePivot;
        public bool UpdateSizeAndAspectRatio;

        protected override void OnModuleLoaded()
        {
            var source = GetComponent<UIRect>();
            var target = Instance.GetComponent<UIRect>();
            var sourceAsWidget = source as UIWidget;
            var targetAsWidget = target as UIWidget;
            // Anchors are handled before the widget check, so plain UIRects still receive them.
            if (!source || !target)
                return;
            if (CopyAnchors)
            {
                PerformCopyAnchors(source, target);
            }
            if (!sourceAsWidget || !targetAsWidget)
                return;
            if (UpdateDepth)
            {
                UpdateTargetDepth(targetAsWidget, sourceAsWidget.depth, DepthDelta);
            }
            if (UpdatePivot)
                targetAsWidget.pivot = sourceAsWidget.pivot;
            if (UpdateSizeAndAspectRatio)
                CopySizeAndAspect(sourceAsWidget, targetAsWidget);
        }

        /// <summary>
        /// Copies all four anchors and the update mode, then ResetAndUpdateAnchors applies them
        /// immediately.
        /// </summary>
        private static void PerformCopyAnchors(UIRect from, UIRect to)
        {
            CopyAnchor(from.leftAnchor, to.leftAnchor);
            CopyAnchor(from.rightAnchor, to.rightAnchor);
            CopyAnchor(from.topAnchor, to.topAnchor);
            CopyAnchor(from.bottomAnchor, to.bottomAnchor);
            to.updateAnchors = from.updateAnchors;
            to.ResetAndUpdateAnchors();
        }

        /// <summary>
        /// Shifts the whole subtree, inactive children included, so the root lands at the loader's
        /// depth plus delta while keeping relative order. For example, root 5, child 7, loader 20
        /// and delta 1 give root 21 and child 23. The root's depth is read before the loop, because
        /// the root is itself in the list.
        /// </summary>
        private void UpdateTargetDepth(UIWidget targetWidget, int thisWidgetDepth, int depthDelta)
        {
            if (targetWidget == null)
                return;

            var mergedWidgetDepth = targetWidget.depth;
            var allTargetChildrenWidgets = targetWidget.GetComponentsInChildren<UIWidget>(true);
            foreach (var targetChildrenWidget in allTargetChildrenWidgets)
            {
                var initialChildrenWidgetDepth = targetChildrenWidget.depth;
                targetChildrenWidget.depth = initialChildrenWidgetDepth - mergedWidgetDepth + thisWidgetDepth + depthDelta;
            }
        }

        private static void CopyAnchor(UIRect.AnchorPoint from, UIRect.AnchorPoint to)
        {
            to.Set(from.target, from.relative, from.absolute);
        }

        /// <summary>
        /// Aspect settings are copied before SetDimensions, then the instance is moved to its
        /// parent's origin.
        /// </summary>
        private static void CopySizeAndAspect(UIWidget from, UIWidget to)
        {
            to.aspectRatio = from.aspectRatio;
            to.keepAspectRatio = from.keepAspectRatio;
            to.SetDimensions(from.width, from.height);
            to.transform.localPosition = Vector3.zero;
        }
    }
}
