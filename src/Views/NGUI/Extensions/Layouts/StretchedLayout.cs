/*
 * Stretches the children along one axis so that, together with Gap between neighbours, they fill
 * the widget's length, each keeping its share of the children's summed size. RepositionChildren
 * chooses the pass from StretcheDirection and calls CallOnRepostion afterwards. Each pass
 * positions and resizes every child. With StretchInAnotherDirection, each child's cross-axis size
 * is also set to the widget's.
 */
using Assets.Views.Base.Common.Misc.Attributes;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    [ExecuteInEditMode, RequireComponent(typeof(UIWidget))]
    [AddComponentMenu("Braredex/UI/Layouts/Stretched Layout")]
    public class StretchedLayout : BaseLayout
    {
        [ObservableProperty(EditedCallbackName = "Execute")]
        public LineLayout.ControlsLayoutType StretcheDirection;
        [ObservableProperty(EditedCallbackName = "Execute")]
        public bool StretchInAnotherDirection;

        /// <summary>
        /// Any change to the layout widget triggers a full restretch right after the base handling.
        /// </summary>
        protected override void OnLayoutChanged()
        {
            base.OnLayoutChanged();
            RepositionChildren();
        }

        /// <summary>
        /// Empty: a child change does not lead to a reposition here; only layout changes do.
        /// </summary>
        protected override void OnChildChanged()
        {
        }

        protected override void RepositionChildren()
        {
            if (ChildrenCount == 0)
                return;
            if (StretcheDirection == LineLayout.ControlsLayoutType.Vertical)
                DoVerticalRepositon();
            else
                DoHorizontalRepositon();
            CallOnRepostion();
        }

        protected virtual void DoHorizontalRepositon()
        {
            List<UIWidget> childs = GetChildren().ToList();
            // Example: width 310, Gap 10, children 50 and 150 wide share 300 as 75 and 225. The
            // written sizes feed the next pass, so apart from truncation the ratios carry over.
            float sumWidth = childs.Sum(w => w.localSize.x);
            Vector2 pivot = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            float positionX = -LayoutWidget.width * pivot.x;
            foreach (UIWidget child in childs)
            {
                float fractionW = child.localSize.x / sumWidth;
                float height = StretchInAnotherDirection ? LayoutWidget.localSize.y : child.localSize.y;
                float width = (LayoutWidget.localSize.x - (childs.Count - 1) * Gap.x) * fractionW;
                
                Vector2 pivotOffset = NGUIMath.GetPivotOffset(child.pivot);
                float posX = width*pivotOffset.x + positionX;
                // Top-aligns each child: its top edge lands on the widget's top edge, height * (1
                // - pivot.y), whatever either pivot is.
                float posY = height * (pivotOffset.y - 1f) - LayoutWidget.height * (pivot.y - 1f);
                SetPosition(child, posX, posY);
                SetSize(child, width, height);
                positionX += width + Gap.x;
            }
        }

        protected virtual void DoVerticalRepositon()
        {
            List<UIWidget> childs = GetChildren().ToList();
            float sumHeight = childs.Sum(w => w.localSize.y);
            Vector2 pivot = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            // Starts at the widget's top edge and walks downwards, putting each child's top on
            // positionY.
            float positionY = LayoutWidget.height * (1f - pivot.y);

            foreach (UIWidget child in childs)
            {
                float fractionW = child.localSize.y/sumHeight;
                float height = (LayoutWidget.localSize.y - (childs.Count - 1)*Gap.y)*fractionW;
                float width = StretchInAnotherDirection ? LayoutWidget.localSize.x : child.localSize.x;

                Vector2 pivotOffset = NGUIMath.GetPivotOffset(child.pivot);
                // Puts the child's left edge at -width * pivot.x using the child's own width, so a
                // centred pivot centres the child on 0.
                float posX = width * pivotOffset.x - width * pivot.x;
                float posY = height * (pivotOffset.y - 1f) + positionY;
                SetPosition(child, posX, posY);
                SetSize(child, width, height);
                positionY -= height + Gap.y;
            }
        }

        /// <summary>
        /// The casts truncate, so 75.9 becomes 75.
        /// </summary>
        protected void SetSize(UIWidget widget, float width, float height)
        {
            widget.width = (int) width;
            widget.height = (int) height;
        }
    }
}
