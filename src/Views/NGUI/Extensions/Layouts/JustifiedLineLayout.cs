/*
 * Spreads child widgets at equal steps along the layout widget's width or height, which it leaves
 * unchanged. The step is the length divided by the child count plus one, or minus one when borders
 * are included, and each child sits at a whole multiple of it. The layout pivot is forced to Left
 * first, so positions count from the middle of its left edge.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/UI/Layouts/Justified Line Layout")]
    [RequireComponent(typeof(UIWidget))]
    public class JustifiedLineLayout : BaseLayout
    {
        public enum ControlsLayoutType
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// True puts the first and last children at the ends; false leaves one step of margin at
        /// each end.
        /// </summary>
        public bool IncludeBorders;
        /// <summary>
        /// Adds a quarter of the first child's width to the step and, in the horizontal layout,
        /// shifts each child left by half its width.
        /// </summary>
        public bool IncludeItemWidth;
        public ControlsLayoutType LayoutType;

        /// <summary>
        /// Vertical lines with no LayoutSort use SortWidgetsByDepthReverse.
        /// </summary>
        protected override int SortWidgets(UIWidget w1, UIWidget w2)
        {
            if (LayoutType == ControlsLayoutType.Vertical && LayoutSort == null)
                return SortWidgetsByDepthReverse(w1, w2);
            return base.SortWidgets(w1, w2);
        }


        protected override void RepositionChildren()
        {
            bool isVertical = LayoutType == ControlsLayoutType.Vertical;

             LayoutWidget.pivot = UIWidget.Pivot.Left;
             LayoutWidget.UpdateAnchors();
 
             int count = ChildrenCount;
             if (count == 0)
             {
                 return;
             }
 
             float size = isVertical
                                    ? LayoutWidget.localSize.y
                                    : LayoutWidget.localSize.x;
             // For example, width 300 with 2 children gives 300 / 3 = 100 and points at 100 and
             // 200. With borders, 4 children give 100 and points from 0 to 300. A divisor of 1 or
             // less uses the whole length as the step.
             int i = IncludeBorders ? -1 : 1;
             int signCount = count + i;
             float fixedGap = signCount > 1 ? size / (count + i) : size;
 
             if (isVertical)
             {
                 DoVerticalRepositon(fixedGap);
             }
             else
             {
                 DoHorizontalRepositon(fixedGap);
             }
        }

        private void DoHorizontalRepositon(float fixedGap)
        {
            Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            int index = 0;
            bool isFirst = true;

            foreach (UIWidget widget in GetChildren())
            {
                if (isFirst)
                {
                    CorrectGap(ref fixedGap, widget);
                    isFirst = false;
                }
                Vector2 wPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);

                float xPos = GetChildPosition(index, fixedGap);
                // Puts each child at the pivot's height, the vertical middle: a 40-high
                // bottom-pivot child gets -20.
                float yPos = (widget.localSize.y * wPivotOffset.y) - (widget.localSize.y * pivotOffset.y);

                float shift = (IncludeItemWidth) ? -1.0f * widget.width / 2.0f : 0;
                SetPosition(widget, xPos + shift, yPos);

                index++;
            }
            CallOnRepostion();
        }

        private void DoVerticalRepositon(float fixedGap)
        {
            Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            int index = 0;
            bool isFirst = true;

            foreach (UIWidget widget in GetChildren())
            {
                if (isFirst)
                {
                    CorrectGap(ref fixedGap, widget);
                    isFirst = false;
                }
                Vector2 wPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
                SetPosition(widget,
                    (widget.localSize.x * wPivotOffset.x) - (widget.localSize.x * pivotOffset.x),
                    GetChildPosition(index, fixedGap));
                index++;
            }
            CallOnRepostion();
        }

        private float GetChildPosition(int index, float fixedGap)
        {
            int i = IncludeBorders ? index : index + 1;
            return (i * fixedGap);
        }

        /// <summary>
        /// Applied once, before the first child is placed, so every step, including the first,
        /// grows by the same amount.
        /// </summary>
        private void CorrectGap(ref float gap, UIWidget firstWidget)
        {
            if (IncludeItemWidth)
            {
                gap += firstWidget.localSize.x / 4f;
            }
        }
    }


}
