/*
 * Stacks active children one after another along one axis and sizes the layout widget to the total
 * length and the largest cross size. A child's LayoutGap, when present, replaces the shared Gap
 * before it, and start and end offsets are added. RepositionChildren measures first, applies the
 * MinSize or MinRectSize floor and anchor overrides, and sets the dimensions. The axis pass then
 * places children from a pivot-derived start. Vertical layouts with FitToScrollViewHeight then
 * grow to fill the scroll view panel.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;

using System;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    /// <summary>
    /// Класс подстраивает контейнер UIWidgetContainer под размеры дочерних объектов VRUI.
    /// Возможно выравнивание в горизонтальном, вертикальном направлениях.
    /// </summary>
    [AddComponentMenu("Braredex/UI/Layouts/Line Layout")]
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public class LineLayout : BaseLayout
    {
        /// <summary>
        /// Смещения по горизонтали/вертикали в начале
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 StartOffset;
        
        /// <summary>
        /// Смещения по горизонтали/вертикали в конце
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 EndOffset;

        /// <summary>
        /// Способы выравнивания ячеек.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public ControlsLayoutType LayoutType;

        /// <summary>
        /// Минимальный размер компоновщика.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 MinSize;
        /// <summary>
        /// Растянуть по высоте скролвью.
        /// </summary>
        public bool FitToScrollViewHeight;

        /// <summary>
        /// Read only in vertical mode with FitToScrollViewHeight.
        /// </summary>
        public UIScrollView ScrollView;
        /// <summary>
        /// Минимальный виджет определющий размер компоновщика
        /// если меньше чем MinSize.
        /// </summary>
        public UIWidget MinRectSize;

        #region ControlsLayoutType enum

        public enum ControlsLayoutType { Vertical = 0, Horizontal };

        #endregion

        protected override int SortWidgets(UIWidget w1, UIWidget w2)
        {
            // Vertical layouts without a LayoutSort use reverse depth order.
            if (LayoutType == ControlsLayoutType.Vertical && LayoutSort == null)
            {
                return SortWidgetsByDepthReverse(w1, w2);
            }

            return base.SortWidgets(w1, w2);
        }

        #region Приватные методы

        protected override void RepositionChildren()
        {
            float sizableSideLength = 0;
            float targetedSideLength = 0;

            bool vertical = LayoutType == ControlsLayoutType.Vertical;

            int index = 0;
            foreach (UIWidget widget in GetChildren())
			{
				if (widget == null || !widget.gameObject.activeSelf)
					continue;
				// The cross size is the largest child; the main length is the sum of children,
				// gaps and offsets.
				sizableSideLength = Math.Max(sizableSideLength, vertical ? widget.localSize.x : widget.localSize.y);
				targetedSideLength += vertical ? widget.localSize.y : widget.localSize.x;

				// For example, a horizontal layout with widths 100 and 50, Gap.x 10, and
				// StartOffset.x and EndOffset.x of 5 each gives 5 + 100 + 10 + 50 + 5 = 170.
				LayoutGap gap = widget.GetComponent<LayoutGap>();
				if (gap != null)
				{
					targetedSideLength += vertical ? gap.Gap.y : gap.Gap.x;
					if (index == 0)
						targetedSideLength += vertical ? StartOffset.y : StartOffset.x;
				}
				else if (index != 0)
				{
					targetedSideLength += vertical ? Gap.y : Gap.x;
				}
				else
				{
					targetedSideLength += vertical ? StartOffset.y : StartOffset.x;
				}
				++index;
			}

            targetedSideLength += vertical ? EndOffset.y : EndOffset.x;

            Vector2 resultSize = vertical ? new Vector2(sizableSideLength, targetedSideLength) : new Vector2(targetedSideLength, sizableSideLength);

            // MinRectSize's size, when set, replaces MinSize as the floor.
            var boundaries = new Vector2(MinRectSize ? MinRectSize.width : MinSize.x,
                MinRectSize ? MinRectSize.height : MinSize.y);

            if (resultSize.x < boundaries.x)
            {
                resultSize.x = boundaries.x;
            }
            if (resultSize.y < boundaries.y)
            {
                resultSize.y = boundaries.y;
            }


            // An axis stretched by both anchors keeps its anchored size, overriding both the
            // content size and the floors.
            if (LayoutWidget.leftAnchor.target != null &&
                     LayoutWidget.rightAnchor.target != null) resultSize.x = LayoutWidget.width;
            if (LayoutWidget.topAnchor.target != null &&
                LayoutWidget.bottomAnchor.target != null) resultSize.y = LayoutWidget.height;

            // Casting truncates, so 170.8 becomes 170.
            LayoutWidget.SetDimensions((int)resultSize.x, (int)resultSize.y);

            if (vertical)
            {
                DoVerticalRepositon(targetedSideLength);
                // Stops when there is no scroll view, the option is off or there are no children.
                if (ScrollView == null || !FitToScrollViewHeight || ChildrenCount == 0)
                    return;
                // For example, a panel of 600 and a layout of 450 add 150.
                float emptyHeight = ScrollView.panel.height - LayoutWidget.height;
                if (emptyHeight > 0)
                {
                    LayoutWidget.SetDimensions(LayoutWidget.width, LayoutWidget.height + (int)emptyHeight);
                }
            }
            else
            {
                DoHorizontalRepositon(targetedSideLength);
            }
        }

        private void DoHorizontalRepositon(float sizableSideLength)
        {
            Vector2 delta = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

            // For example, a length of 170 with a centre pivot starts at -85; children run
            // rightward.
            float startPivotPosition = -sizableSideLength * delta.x;
            float widgetSideLengthfilled = startPivotPosition;

            bool first = true;

            foreach(UIWidget widget in GetChildren())
			{
				if (widget == null || !widget.gameObject.activeSelf)
					continue;
				if (first)
					widgetSideLengthfilled += StartOffset.x;

				LayoutGap gap = widget.GetComponent<LayoutGap>();
				if (gap != null)
				{
					widgetSideLengthfilled += gap.Gap.x;
				}
				else if (!first)
				{
					widgetSideLengthfilled += Gap.x;
				}
				first = false;

				Vector2 widgetPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
				Vector2 widgetLocalSize = widget.localSize;
				// Puts the widget's left edge at the filled mark.
				float posX = widgetLocalSize.x * widgetPivotOffset.x + widgetSideLengthfilled;
				// Aligns the cross axis by the layout pivot; a centre pivot centres each widget on
				// 0.
				float posY = widgetLocalSize.y * widgetPivotOffset.y - widgetLocalSize.y * delta.y;

				SetPosition(widget, posX, posY);
				widgetSideLengthfilled += widgetLocalSize.x;
			}
            CallOnRepostion();
        }

        private void DoVerticalRepositon(float sizableSideLength)
        {
            Vector2 delta = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

            // The vertical run stacks upward. A bottom pivot starts at 0, and a top pivot starts
            // at -length so the last child ends at 0.
            float startPivotPosition = -sizableSideLength * delta.y;
            float widgetSideLengthfilled = startPivotPosition;

            bool first = true;
			foreach (UIWidget widget in GetChildren())
			{
				if (widget == null || !widget.gameObject.activeSelf)
					continue;
				if (first)
					widgetSideLengthfilled += StartOffset.y;

				LayoutGap gap = widget.GetComponent<LayoutGap>();
				if (gap != null)
				{
					widgetSideLengthfilled += gap.Gap.y;
				}
				else if (!first)
				{
					widgetSideLengthfilled += Gap.y;
				}
				first = false;

				Vector2 widgetPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
				Vector2 widgetLocalSize = widget.localSize;
				float posX = widgetLocalSize.x * widgetPivotOffset.x - widgetLocalSize.x * delta.x;
				// Puts the widget's bottom edge at the filled mark.
				float posY = widgetLocalSize.y * widgetPivotOffset.y + widgetSideLengthfilled;

				SetPosition(widget, posX, posY);
				widgetSideLengthfilled += widgetLocalSize.y;
			}
            CallOnRepostion();
        }

        #endregion
    }
}
