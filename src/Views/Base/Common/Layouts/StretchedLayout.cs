/*
 * Resizes and places the child widgets of a UIWidget so that together they fill it along one axis.
 * RepositionChildren picks the horizontal or vertical pass from StretcheDirection, then runs
 * CallOnRepostion. Each pass shares the layout's length, minus the gaps, among the children in
 * proportion to their current sizes. A change in a child does not trigger this.
 */
using System.Linq;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/UI/Layouts/Stretched Layout")]
    public class StretchedLayout : BaseLayout
    {
        [ObservableProperty(EditedCallbackName = "Execute")]
        public LineLayout.ControlsLayoutType StretcheDirection;

        [ObservableProperty(EditedCallbackName = "Execute")]
        public bool StretchInAnotherDirection;

        protected override void OnLayoutChanged()
        {
            base.OnLayoutChanged();
            RepositionChildren();
        }

        /// <summary>
        /// Empty, so a change in a child causes no reposition here.
        /// </summary>
        protected override void OnChildChanged()
        {
        }

        protected override void RepositionChildren()
        {
            // With no children, both passes and CallOnRepostion are skipped.
            if (ChildrenCount == 0)
            {
                return;
            }
            if (StretcheDirection == LineLayout.ControlsLayoutType.Vertical)
            {
                DoVerticalRepositon();
            }
            else
            {
                DoHorizontalRepositon();
            }
            CallOnRepostion();
        }

        protected virtual void DoHorizontalRepositon()
        {
            var children = GetChildren().ToList();
            float childrenSizes = children.Sum(w => w.localSize.x);
            Vector2 BasePivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            // bPos starts at the layout's left edge, allowing for its pivot, and moves right by
            // each new width plus Gap.x.
            float bPos = (-LayoutWidget.width * BasePivotOffset.x);
            foreach (UIWidget w in children)
            {
                float koef = w.localSize.x/childrenSizes;
                float newHeight = StretchInAnotherDirection ? LayoutWidget.localSize.y : w.localSize.y;
                // The width left after the gaps is shared in proportion to current widths: a
                // layout 300 wide with Gap.x 10 and children 50 and 150 wide splits 290 into 72.5
                // and 217.5.
                float newWidth = (LayoutWidget.localSize.x - (children.Count - 1)*Gap.x)*koef;
                Vector2 pivotOffset = NGUIMath.GetPivotOffset(w.pivot);
                float x = newWidth*pivotOffset.x + bPos;
                // Puts the child's top edge on the layout's top edge for any pair of pivots; x
                // puts its left edge at bPos.
                float y = newHeight*(pivotOffset.y - 1) - LayoutWidget.height*(BasePivotOffset.y - 1);
                SetPosition(w, x, y);
                SetSize(w, newWidth, newHeight);
                bPos += newWidth + Gap.x;
            }
        }

        protected virtual void DoVerticalRepositon()
        {
            var children = GetChildren().ToList();
            float childrenSizes = children.Sum(w => w.localSize.y);
            Vector2 BasePivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            // bPos starts at the layout's top edge and moves down by each new height plus Gap.y.
            float bPos = LayoutWidget.height * (1f - BasePivotOffset.y);
            foreach (UIWidget w in children)
            {
                float koef = w.localSize.y/childrenSizes;
                float newHeight = (LayoutWidget.localSize.y - (children.Count - 1)*Gap.y)*koef;
                float newWidth = StretchInAnotherDirection ? LayoutWidget.localSize.x : w.localSize.x;
                Vector2 pivotOffset = NGUIMath.GetPivotOffset(w.pivot);
                float x = newWidth*pivotOffset.x - newWidth*BasePivotOffset.x;
                float y = newHeight*(pivotOffset.y - 1) + bPos;
                SetPosition(w, x, y);
                SetSize(w, newWidth, newHeight);
                bPos -= newHeight + Gap.y;
            }
        }

        protected void SetSize(UIWidget widget, float width, float height)
        {
            // The cast truncates, so 72.5 becomes 72, while bPos has already advanced by the float
            // size.
            widget.width = (int) width;
            widget.height = (int) height;
        }
    }
}
