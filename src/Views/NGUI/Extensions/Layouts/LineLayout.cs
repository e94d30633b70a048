/*
 * Sizes a widget to fit its active children in one row or column, then places them one after
 * another along that axis. RepositionChildren first measures the main-axis length and the largest
 * cross-axis size. It clamps that size to a minimum and to any two-sided anchors, sets the
 * widget's dimensions, and then runs one positioning pass using the same gap rules as the
 * measurement. A LayoutGap on a child overrides the shared Gap, and UseGapBounds recomputes Gap
 * afterwards from the leftover space.
 */
using Assets.Views.Base.Common.Misc.Attributes;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    using System;
    using UnityEngine;

    [ExecuteInEditMode, RequireComponent(typeof(UIWidget))]
    [AddComponentMenu("Braredex/UI/Layouts/Line Layout")]
    public class LineLayout : BaseLayout
    {
        public enum ControlsLayoutType
        {
            Vertical,
            Horizontal
        }

        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 StartOffset;
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 EndOffset;
        [ObservableProperty(EditedCallbackName = "Execute")]
        public ControlsLayoutType LayoutType;
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 MinSize;

        /// <summary>
        /// Only read in the vertical layout: together with ScrollView, it grows the widget to at
        /// least the scroll view panel's height after the children are placed.
        /// </summary>
        public bool FitToScrollViewHeight;
        public UIScrollView ScrollView;
        /// <summary>
        /// When assigned, its width and height replace MinSize as the minimum dimensions, and
        /// ValidateGapValue measures the available length on it instead of on the layout widget.
        /// </summary>
        public UIWidget MinRectSize;

        public bool UseGapBounds;
        public Vector2 MinGap;
        public Vector2 MaxGap;

        /// <summary>
        /// Vertical layouts without a LayoutSort order children by reversed depth; everything else
        /// uses the base ordering.
        /// </summary>
        protected override int SortWidgets(UIWidget w1, UIWidget w2)
        {
            if(LayoutType == ControlsLayoutType.Vertical && LayoutSort == null)
                return SortWidgetsByDepthReverse(w1, w2);
            return base.SortWidgets(w1, w2);
        }

        protected override void RepositionChildren()
        {
            float sizableSideLength = 0;
            // Main-axis length is StartOffset, each child's size, the gap before each later child
            // (or its LayoutGap), then EndOffset. Example, vertical, StartOffset.y 5, Gap.y 10,
            // EndOffset.y 5 and three 20-high children: 5 + 20 + 10 + 20 + 10 + 20 + 5 = 90.
            float sumOfSide = 0;
            bool isVertical = LayoutType == ControlsLayoutType.Vertical;

            int counter = 0;
            foreach (UIWidget w in GetChildren())
            {
                // Skipped here and in both positioning passes, so null and inactive children take
                // neither space nor a gap.
                if (w == null || !w.gameObject.activeSelf)
                {
                    continue;
                }
                sizableSideLength = Math.Max(sizableSideLength, isVertical ? w.localSize.x : w.localSize.y);
                sumOfSide += (isVertical ? w.localSize.y : w.localSize.x);
                var gap = w.GetComponent<LayoutGap>();
                // A LayoutGap on a child replaces the default gap before it, even on the first
                // child, where it comes on top of StartOffset, as in the positioning passes.
                if (gap != null)
                {
                    sumOfSide += isVertical ? gap.Gap.y : gap.Gap.x;
                    if (counter == 0)
                        sumOfSide += isVertical ? StartOffset.y : StartOffset.x;
                }
                else if (counter != 0)
                    sumOfSide += (isVertical ? Gap.y : Gap.x);
                else
                    sumOfSide += (isVertical ? StartOffset.y : StartOffset.x);
                counter++;
            }
            sumOfSide += isVertical ? EndOffset.y : EndOffset.x;
            Vector2 dimension = isVertical ? new Vector2(sizableSideLength, sumOfSide) : new Vector2(sumOfSide, sizableSideLength);

            var minDimension = new Vector2(MinRectSize == null ? MinSize.x : MinRectSize.width,
                                           MinRectSize == null ? MinSize.y : MinRectSize.height);
            if (dimension.x < minDimension.x)
            {
                dimension.x = minDimension.x;
            }
            if (dimension.y < minDimension.y)
            {
                dimension.y = minDimension.y;
            }
            // A widget anchored on both sides of an axis keeps its current size on that axis,
            // overriding both the content size and the minimum.
            if (LayoutWidget.leftAnchor.target != null && LayoutWidget.rightAnchor.target != null)
            {
                dimension.x = LayoutWidget.width;
            }
            if (LayoutWidget.topAnchor.target != null && LayoutWidget.bottomAnchor.target != null)
            {
                dimension.y = LayoutWidget.height;
            }
            LayoutWidget.SetDimensions((int)dimension.x, (int)dimension.y);
            if (isVertical)
            {
                // The measured length is passed, not the widget size after clamping, so the pivot
                // placement follows the content: with a centred pivot and a content length of 90,
                // the first child starts at -45 even if the widget was grown to 120.
                DoVerticalRepositon(sumOfSide);
                if (ScrollView != null &&
                    FitToScrollViewHeight &&
                    ChildrenCount != 0)
                {
                // Only ever grows the widget to the panel height; the children are not placed
                // again.
                var diff = ScrollView.panel.height - LayoutWidget.height;
                if (diff > 0.0f)
                    LayoutWidget.SetDimensions(LayoutWidget.width, LayoutWidget.height + (int) diff);
                }
            }
            else
            {
                DoHorizontalRepositon(sumOfSide);
            }
            // Reached in both layouts once the children are placed.
            if (UseGapBounds)
            {
                // Gap is rewritten after the children were placed, so the new value takes effect
                // on the next reposition.
                ValidateGapValue(isVertical, sumOfSide);
            }
        }

        /// <summary>
        /// The length argument is the measured content length. The run starts at -length * pivot.x,
        /// so a left pivot starts at 0. Each child's left edge lands on the running position.
        /// Across the axis, each child's bottom is set to -height * pivot.y using its own height,
        /// so the child is centred on 0 for a centred pivot.
        /// </summary>
        private void DoHorizontalRepositon(float sizableSideLength)
        {
            Vector2 pivot = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            float widgetPos = -sizableSideLength * pivot.x;
            float currentPos = widgetPos;
            bool first = true;
            foreach (UIWidget w in GetChildren())
            {
                if (w == null || !w.gameObject.activeSelf)
                {
                    continue;
                }
                // StartOffset comes only before the first active child, with its LayoutGap added
                // on top. The shared Gap comes only before later children, matching the measuring
                // loop.
                if (first)
                    currentPos += StartOffset.x;
                var gap = w.GetComponent<LayoutGap>();
                if (gap != null)
                    currentPos += gap.Gap.x;
                else if(!first)
                    currentPos += Gap.x;
                first = false;

                Vector2 pivotOffset = NGUIMath.GetPivotOffset(w.pivot);
                Vector2 size = w.localSize;
                float posX = size.x * pivotOffset.x + currentPos;
                float posY = size.y * pivotOffset.y - size.y * pivot.y;
                SetPosition(w, posX, posY);
                currentPos += size.x;
            }
            CallOnRepostion();
        }

        /// <summary>
        /// Mirrors the horizontal pass along y: children stack upwards from -length * pivot.y with
        /// each bottom edge on the running position, so earlier children sit lower.
        /// </summary>
        private void DoVerticalRepositon(float sizableSideLength)
        {
            Vector2 pivot = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            float widgetPos = -sizableSideLength * pivot.y;
            float currentPos = widgetPos;
            bool first = true;
            foreach (UIWidget w in GetChildren())
            {
                if (w == null || !w.gameObject.activeSelf)
                {
                    continue;
                }
                if (first)
                    currentPos += StartOffset.y;
                var gap = w.GetComponent<LayoutGap>();
                if (gap != null)
                    currentPos += gap.Gap.y;
                else if (!first)
                    currentPos += Gap.y;
                first = false;

                Vector2 pivotOffset = NGUIMath.GetPivotOffset(w.pivot);
                Vector2 size = w.localSize;
                float posX = size.x * pivotOffset.x - size.x * pivot.x;
                float posY = size.y * pivotOffset.y + currentPos;
                SetPosition(w, posX, posY);
                currentPos += size.y;
            }
            CallOnRepostion();
        }

        /// <summary>
        /// cumulativeSide removes the current gaps from the measured length, and indentSide spreads
        /// the difference between the reference rect's length and cumulativeSide over
        /// ChildrenCount, rounded up. Example: rect 400, measured 420, Gap 10, 5 children gives 420
        /// - 40 = 380, then ceil(20 / 5) = 4.
        /// </summary>
        private void ValidateGapValue(bool isVertical, float sizableSideLength)
        {
            float minGap = isVertical ? MinGap.y : MinGap.x;
            float maxGap = isVertical ? MaxGap.y : MaxGap.x;
            float currenGap = isVertical ? Gap.y : Gap.x;

            var rect = MinRectSize ?? LayoutWidget;
            float rectSide = isVertical ? rect.localSize.y : rect.localSize.x;
            float cumulativeSide = sizableSideLength - currenGap*(ChildrenCount - 1);
            float indentSide = (float)Math.Ceiling((rectSide - cumulativeSide)/ChildrenCount);
            
            // When the content fits, the gap is only ever lowered to MaxGap. When it overflows,
            // the computed gap is clamped to MinGap..MaxGap and applied, so in the example above
            // MinGap 6 gives 6.
            bool toFixedGap = sizableSideLength - rectSide > 0;

            if (!toFixedGap)
            {
                if (indentSide > maxGap)
                {
                    SetGapValue(isVertical, maxGap);
                }
                return;
            }

            if (indentSide < minGap)
            {
                indentSide = minGap;
            } 
            else if (indentSide > maxGap)
            {
                indentSide = maxGap;
            }


            SetGapValue(isVertical, indentSide);

        }

        private void SetGapValue(bool isVertical, float val)
        {
            if (isVertical)
                Gap.y = val;
            else
                Gap.x = val;
        }

    }
}
