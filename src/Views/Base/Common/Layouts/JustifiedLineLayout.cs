/*
 * Spaces children at equal steps along one axis of the layout widget, with positions taken from
 * each child's index rather than from widget sizes. RepositionChildren forces the layout pivot to
 * Left, divides the axis length into steps and hands the step to a per-axis pass. Each pass may
 * widen the step once from the first child, then places child i at i or i + 1 steps. The layout
 * widget is never resized.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    /// <summary>
    /// Перекомпановщик, длина линии которого рассчитывается из расчета ее прижатия к краям.
    /// Либо сдвигает ряд на половину его длины.
    /// </summary>
    [AddComponentMenu("Braredex/UI/Layouts/Justified Line Layout")]
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public class JustifiedLineLayout : BaseLayout
    {
        #region Перечисления

        public enum ControlsLayoutType
        {
            Vertical,
            Horizontal
        }

        #endregion

        #region Защищенные методы

        protected override int SortWidgets(UIWidget w1, UIWidget w2)
        {
            // Vertical layouts without a LayoutSort use reverse depth order; otherwise the base
            // ordering applies.
            if (LayoutType == ControlsLayoutType.Vertical && LayoutSort == null)
            {
                return SortWidgetsByDepthReverse(w1, w2);
            }
            return base.SortWidgets(w1, w2);
        }

        protected override void RepositionChildren()
        {
            bool vertical = LayoutType == ControlsLayoutType.Vertical;

            // Fixing the pivot to Left makes the anchor offsets in the passes (0, 0.5).
            LayoutWidget.pivot = UIWidget.Pivot.Left;
            LayoutWidget.UpdateAnchors();

            int children = ChildrenCount;
            if (children == 0)
            {
                return;
            }
            float sizableSideLength = vertical ? LayoutWidget.localSize.y : LayoutWidget.localSize.x;

            // For example, 4 children over 400: IncludeBorders gives 3 steps of about 133, at 0,
            // 133, 267 and 400. Without it there are 5 steps of 80, at 80, 160, 240 and 320, which
            // leaves equal space at both ends.
            int excludeOne = IncludeBorders ? -1 : 1;
            int elements = children + excludeOne;

            // With borders and one or two children, elements drops to 0 or 1 and the whole length
            // becomes the step; two children then sit at 0 and the full length.
            float fixedGap = elements > 1 ? sizableSideLength / (children + excludeOne) : sizableSideLength;
            if (vertical)
            {
                DoVerticalRepositon(fixedGap);
                return;
            }
            DoHorizontalRepositon(fixedGap);
        }

        #endregion

        #region Публичные поля

        /// <summary>
        /// Определяет включение границ для расчета фиксированного расстояния среди объектов
        /// </summary>
        public bool IncludeBorders;

        /// <summary>
        /// Рассчитывать когда расстояние корректируется на половину размера ширины объекта
        /// </summary>
        public bool IncludeItemWidth;

        /// <summary>
        /// Направление обработки слоя
        /// </summary>
        public ControlsLayoutType LayoutType;

        #endregion

        #region Приватные методы

        private void DoHorizontalRepositon(float fixedGap)
        {
            Vector2 anchor = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            int i = 0;
            bool firstValue = true;
            foreach (UIWidget widget in GetChildren())
            {
                if (firstValue)
                {
                    // Only the first widget adjusts the step, so every child uses the same step.
                    CorrectGap(ref fixedGap, widget);
                    firstValue = false;
                }
                Vector2 widgetPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
                float posX = GetChildPosition(i, fixedGap);
                // With the Left pivot, anchor.y is 0.5, which centres each widget on the layout's
                // middle line.
                float posY = widget.localSize.y * widgetPivotOffset.y -
                             widget.localSize.y * anchor.y;
                // IncludeItemWidth shifts each child left by half its width. For example, a
                // 60-wide left-pivot child at 80 starts at 50.
                float deltaX = IncludeItemWidth ? ((-1) * widget.width / 2.0f) : 0;
                SetPosition(widget, posX + deltaX, posY);
                ++i;
            }
            CallOnRepostion();
        }

        private void DoVerticalRepositon(float fixedGap)
        {
            Vector2 anchor = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            int i = 0;
            bool firstValue = true;
            foreach (UIWidget widget in GetChildren())
            {
                if (firstValue)
                {
                    CorrectGap(ref fixedGap, widget);
                    firstValue = false;
                }
                Vector2 widgetPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
                // anchor.x is 0 for the Left pivot, so each widget's left edge sits at x 0.
                float posX = widget.localSize.x * widgetPivotOffset.x -
                             widget.localSize.x * anchor.x;
                // Vertical positions grow upward from 0 in steps.
                float posY = GetChildPosition(i, fixedGap);
                SetPosition(widget, posX, posY);
                ++i;
            }
            CallOnRepostion();
        }

        #endregion


        #region Внутреннее

        private float GetChildPosition(int index, float fixedGap)
        {
            // Without borders the first child sits one step in, not at 0.
            int i = IncludeBorders ? index : index + 1;
            return i * fixedGap;
        }

        private void CorrectGap(ref float gap, UIWidget firstWidget)
        {
            if (IncludeItemWidth)
            {
                // Adds a quarter of the first widget's width, read from x in both passes. For
                // example, a step of 80 with a 40-wide widget becomes 90.
                gap += firstWidget.localSize.x / 4.0f;
            }
        }

        #endregion
    }
}
