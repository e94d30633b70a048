/*
 * Places the layout widget's child widgets in a grid, either as columns filled from the top and
 * added to the right, or as rows filled from the left and added below. Each pass first lays
 * children out from a top-left origin at zero. It then resizes the layout widget on each axis that
 * is not anchored at both ends, and finally moves every child by the layout pivot. The row mode
 * can also cap the row count, fading cut-off children to zero alpha and optionally showing an
 * ellipsis widget. It also notes each row's width, which is used for per-row centering during that
 * pass only.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    [ExecuteInEditMode]
    [AddComponentMenu("Braredex/UI/Layouts/Grid Layout")]
    [RequireComponent(typeof(UIWidget))]
    public partial class GridLayout : BaseLayout
    {
        /// <summary>
        /// Vertical fills columns from the top and adds them to the right; Horizontal fills rows
        /// from the left and adds them below.
        /// </summary>
        public enum GridFillType
        {
            Vertical,
            Horizontal,
        }

        public GridFillType FillType;
        /// <summary>
        /// Items per column or row. When this is 0, the layout wraps on the layout widget's height
        /// or width instead, and only then can a row wrap on width.
        /// </summary>
        public int MaxPerLine;
        /// <summary>
        /// Used by the horizontal fill only. A value of 0 leaves the row count open; otherwise
        /// children past the last allowed row are kept but faded to zero alpha.
        /// </summary>
        public int MaxRowsAmount;
        /// <summary>
        /// Used by the horizontal fill only: each row is shifted by its own recorded width rather
        /// than the widest row's, which centers rows one by one under a centre pivot.
        /// </summary>
        public bool UseCenterAlign;
        /// <summary>
        /// Used by the horizontal fill only: with an even child count, the per-row count becomes
        /// the count divided by MaxRowsAmount, or by 2 when that is 0, in place of MaxPerLine.
        /// </summary>
        public bool RectPositioning;
        /// <summary>
        /// Placed at the end of the last allowed row when children are cut off there, provided
        /// AddEllipsis is set.
        /// </summary>
        public UIWidget EllipsisObject;
        public bool AddEllipsis;
        /// <summary>
        /// Maps the index of the last child in a row to that row's width; a horizontal pass fills
        /// it and clears it at its end.
        /// </summary>
        private readonly Dictionary<int, float> _repositionDict = new Dictionary<int, float>();

        /// <summary>
        /// Hides the ellipsis up front; only a horizontal pass that cuts children off shows it
        /// again.
        /// </summary>
        protected override void OnStarting()
        {
            base.OnStarting();
            if (EllipsisObject != null)
            {
                EllipsisObject.gameObject.SetActive(false);
            }
        }

        protected override void RepositionChildren()
        {
            bool isVertical = FillType == GridFillType.Vertical;
            if (isVertical)
            {
                DoVerticalRepositon();
            }
            else
            {
                DoHorizontalRepositon();
            }
        }


        /// <summary>
        /// Lays children in columns from the left, each filled from the top, breaking a column after
        /// MaxPerLine items, or on the layout height when MaxPerLine is 0.
        /// </summary>
        private void DoVerticalRepositon()
        {
            int columnItemCount = 0;
            // Height used so far in the current column, including a trailing Gap.y after each
            // item.
            float columnHeight = 0;
            float columnWidth = 0;
            float columnOffset = 0;
            float maxColumnHeight = 0;

            foreach (UIWidget widget in GetChildren())
            {
                if (widget == null || !widget.gameObject.activeSelf)
                    continue;

                Vector2 size = widget.localSize;
                // With MaxPerLine 0, height 100, items 40 tall and Gap.y 10, items go at 0 and 50;
                // then 100 + 40 >= 100 starts a new column. A layout height of 0 never breaks a
                // column.
                bool isColumnFull = MaxPerLine > 0
                    ? columnItemCount >= MaxPerLine
                    : LayoutWidget.localSize.y > 0 && columnHeight + size.y >= LayoutWidget.localSize.y;
                // An empty column takes the item anyway, so an item taller than the layout gets a
                // column of its own instead of leaving an empty one.
                if (isColumnFull && columnItemCount > 0)
                {
                    // Drops the trailing gap, so the 100 in the example above becomes 90.
                    maxColumnHeight = Mathf.Max(maxColumnHeight, columnHeight - Gap.y);
                    columnOffset += columnWidth + Gap.x;
                    columnHeight = 0;
                    columnWidth = 0;
                    columnItemCount = 0;
                }

                Vector2 pivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
                // Puts the item's top edge at -columnHeight and its left edge at columnOffset,
                // whatever its pivot. For example, a 40x20 centre-pivot item at columnHeight 30
                // gets y = 10 - 30 - 20 = -40.
                SetPosition(widget, size.x * pivotOffset.x + columnOffset, size.y * pivotOffset.y - columnHeight - size.y);

                columnHeight += size.y + Gap.y;
                columnWidth = Mathf.Max(columnWidth, size.x);
                columnItemCount++;
            }
            maxColumnHeight = Mathf.Max(maxColumnHeight, columnHeight - Gap.y);
            float totalWidth = columnOffset + columnWidth;

            // An axis anchored at both ends keeps its size; otherwise the layout widget takes the
            // content size, truncated to whole units.
            if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
                LayoutWidget.SetDimensions((int)totalWidth, LayoutWidget.height);

            if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
                LayoutWidget.SetDimensions(LayoutWidget.width, (int)maxColumnHeight);

            // The children were laid out downward from zero; this moves them by the layout pivot.
            Vector2 delta = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            foreach (UIWidget widget in GetChildren())
            {
                Vector3 position = widget.transform.localPosition;
                // The block spans 0..totalWidth and -maxColumnHeight..0. With a centre pivot,
                // width 200 and height 90, x moves by -100 and y by +45.
                SetPosition(widget, position.x - totalWidth * delta.x, position.y - maxColumnHeight * delta.y + maxColumnHeight);
            }
            CallOnRepostion();
        }

        /// <summary>
        /// Fills rows from the left, starting from the top. A row closes on MaxPerLine (or the
        /// RectPositioning split), or on the layout width when MaxPerLine is 0. With MaxRowsAmount
        /// set, children past the last row are faded out and the ellipsis can be shown after the
        /// cut.
        /// </summary>
        private void DoHorizontalRepositon()
        {
            int elementsInLineCount = 0;
            // 1-based number of the row being filled, compared against MaxRowsAmount.
            int lineId = 1;
            float currentRowWidth = 0;
            float currentRowHeight = 0;
            float currentMaxRowWidth = 0;
            float previousRowWidth = 0;
            float sumRowsHeight = 0;
            List<UIWidget> hideWidgets = new List<UIWidget>();
            bool isRepositioned = false;
            // Set once the last allowed row is full and the ellipsis is in use; from then on, each
            // further active child other than the ellipsis is faded out.
            bool isNoValueBecauseRowsLimit = false;
            var index = 0;
            // Lowered to index + 1 when the last row fills, so the last-child step below closes
            // the layout there.
            var childrenCount = ChildrenCount;
            var widgets = new List<UIWidget>(GetChildren());

            if (EllipsisObject != null)
            {
                // Gives the ellipsis a numeric name equal to the list count, which
                // LayoutSortByName compares as a number.
                EllipsisObject.gameObject.name = widgets.Count.ToString(CultureInfo.InvariantCulture);
            }

            foreach (UIWidget widget in widgets)
            {
                if (widget == null || !widget.gameObject.activeSelf)
                    continue;

                // Undoes any fade from an earlier pass before this pass decides again.
                widget.alpha = 1.0f;

                bool isWidthExceeded = CheckIsWidthExceeded(widget, currentRowWidth);
                if (isWidthExceeded || isNoValueBecauseRowsLimit)
                {
                    // The ellipsis never wraps; it stays on the row being filled.
                    if (widget != EllipsisObject)
                    {
                        if (MaxRowsAmount > 0)
                        {
                            // A wrap that would open row MaxRowsAmount + 1, or any child once
                            // ellipsis mode is on, is faded out instead of placed.
                            if (MaxRowsAmount < lineId + 1 || isNoValueBecauseRowsLimit)
                            {
                                hideWidgets.Add(widget);
                                index++;
                                continue;
                            }
                        }

                        // The row width carries a trailing Gap.x at this point, so it is removed
                        // for the width recorded for centering.
                        previousRowWidth = currentRowWidth - Gap.x;
                        currentMaxRowWidth = Mathf.Max(currentMaxRowWidth, currentRowWidth);
                        sumRowsHeight += currentRowHeight + Gap.y;
                        currentRowHeight = 0;
                        currentRowWidth = 0;
                        lineId++;
                    }
                }

                Vector2 size = widget.localSize;
                currentRowHeight = Mathf.Max(size.y, currentRowHeight);
                Vector2 pivotOffset = NGUIMath.GetPivotOffset(widget.pivot);

                // In ellipsis mode, the last-child step has already added this row's height to
                // sumRowsHeight, so subtracting it keeps the ellipsis on that row.
                float shift = (isNoValueBecauseRowsLimit) ? sumRowsHeight - currentRowHeight : sumRowsHeight;

                // Same rule as the column fill: left edge at currentRowWidth, top edge at -shift.
                SetPosition(widget,
                    (widget.localSize.x * pivotOffset.x) + currentRowWidth,
                    (widget.localSize.y * pivotOffset.y) - shift - widget.localSize.y);

                currentRowWidth += widget.localSize.x;

                if (MaxRowsAmount > 0 && MaxRowsAmount == lineId)
                {
                    // This check only sees width when MaxPerLine is 0; otherwise it fires only at
                    // the end of the list.
                    if (CheckNextChildWidthExceeded(widgets, index, currentRowWidth) || isNoValueBecauseRowsLimit)
                    {
                        if (AddEllipsis && EllipsisObject != null && index != widgets.Count - 1)
                        {
                            isNoValueBecauseRowsLimit = true;
                            // If the ellipsis would not fit after this child, this child is faded
                            // out too.
                            if (CheckIsWidthExceeded(EllipsisObject, currentRowWidth) && widget != EllipsisObject)
                            {
                                hideWidgets.Add(widget);
                            }
                        }

                        childrenCount = index + 1;
                    }
                }

                //if last
                if (index == childrenCount - 1 && !isRepositioned)
                {
                    sumRowsHeight += currentRowHeight;
                    currentMaxRowWidth = Mathf.Max(currentMaxRowWidth, currentRowWidth);
                    if (isWidthExceeded)
                    {
                        _repositionDict[index - 1] = previousRowWidth;
                    }
                    _repositionDict[index] = currentRowWidth;

                    isRepositioned = true;
                    // With no cut there is nothing left to place. After a cut, the loop goes on so
                    // the remaining children are faded and the ellipsis is placed, without
                    // advancing index.
                    if (childrenCount == ChildrenCount)
                        break;
                    continue;
                }

                int elementsNumberLimit;
                // For example, 6 children with MaxRowsAmount 0 give 3 per row; an odd count falls
                // back to MaxPerLine.
                if (RectPositioning && (childrenCount % 2 == 0))
                {
                    if (MaxRowsAmount > 0)
                    {
                        elementsNumberLimit = childrenCount / MaxRowsAmount;
                    }
                    else
                    {
                        elementsNumberLimit = childrenCount / 2;
                    }
                }
                else
                {
                    elementsNumberLimit = MaxPerLine;
                }

                // A limit of 0 turns the count off, and the counter only advances when a limit is
                // set.
                bool isElementsLimitReached = (elementsNumberLimit > 0) && (++elementsInLineCount >= elementsNumberLimit);
                if (isElementsLimitReached || isWidthExceeded)
                {
                    elementsInLineCount = 0;
                    currentMaxRowWidth = Mathf.Max(currentMaxRowWidth, currentRowWidth);
                    // A count limit starts a new row after this child. A width wrap already did so
                    // above, so here it only records where the previous row ended.
                    if (!isWidthExceeded)
                    {
                        sumRowsHeight += currentRowHeight + Gap.y;
                        currentRowWidth = 0;
                        currentRowHeight = 0;
                        lineId++;
                    }
                    else
                    {
                        _repositionDict[index - 1] = previousRowWidth;
                    }
                }

                // Adds the gap after a child only on a non-empty row, so a fresh row does not
                // start with one.
                if (Mathf.RoundToInt(currentRowWidth) != 0)
                {
                    currentRowWidth += Gap.x;
                }

                index++;
            }

            // Sizes come from the widest row and the summed row heights, applied only on axes not
            // anchored at both ends.
            if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
                LayoutWidget.SetDimensions((int)currentMaxRowWidth, LayoutWidget.height);

            if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
                LayoutWidget.SetDimensions(LayoutWidget.width, (int)sumRowsHeight);

            Vector2 layoutPivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

            if (EllipsisObject != null)
            {
                EllipsisObject.gameObject.SetActive(isNoValueBecauseRowsLimit);
            }

            index = 0;
            foreach (UIWidget child in GetChildren())
            {
                // With UseCenterAlign, each child uses its row's recorded width, so under a centre
                // pivot a 200-wide row moves by -100 whatever the widest row is.
                float offset = UseCenterAlign ? GetRowWidth(index) : currentMaxRowWidth;
                var pivot = new Vector2(-offset * layoutPivotOffset.x, -sumRowsHeight * layoutPivotOffset.y);
                var localPosition = child.transform.localPosition;
                SetPosition(child,
                    pivot.x + localPosition.x,
                    pivot.y + localPosition.y + sumRowsHeight);
                index++;
            }

            _repositionDict.Clear();

            // Faded children keep their place in the hierarchy and return to full alpha on the
            // next pass.
            foreach (UIWidget hidden in hideWidgets)
            {
                hidden.alpha = 0.0f;
            }
            CallOnRepostion();
        }

        /// <summary>
        /// Treats a missing list or a missing next child as exceeded, and adds the Gap.x that would
        /// come before the next child.
        /// </summary>
        private bool CheckNextChildWidthExceeded(List<UIWidget> children, int currentIndex, float currentRowWidth)
        {
            if (children == null || currentIndex >= children.Count() - 1)
            {
                return true;
            }
            var nextChild = children.ElementAt(currentIndex + 1);
            return nextChild != null && CheckIsWidthExceeded(nextChild, currentRowWidth + Gap.x);
        }

        /// <summary>
        /// Width only counts when MaxPerLine is 0 and the layout has a width. For example, a row of
        /// 180 plus a 30-wide child against width 200 wraps, and reaching the width exactly also
        /// wraps.
        /// </summary>
        private bool CheckIsWidthExceeded(UIWidget widget, float currentRowWidth)
        {
            if (widget == null)
            {
                return false;
            }

            var currentWidth = currentRowWidth + widget.localSize.x;
            return MaxPerLine == 0 && LayoutWidget.localSize.x > 0 && currentWidth >= LayoutWidget.localSize.x;
        }

        /// <summary>
        /// Returns the width of the first recorded row whose last index is at or after id. Entries
        /// go in with rising keys, so {2: 150, 5: 90} gives 90 for id 4; an id past every key gives
        /// 0.
        /// </summary>
        private float GetRowWidth(int id)
        {
            if (_repositionDict == null || _repositionDict.Count == 0)
            {
                return 0;
            }
            foreach (var rowWidth in _repositionDict)
            {
                if (id <= rowWidth.Key)
                {
                    return rowWidth.Value;
                }
            }
            return 0;
        }

    }
}
