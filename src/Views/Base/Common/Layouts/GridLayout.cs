/*
 * Arranges active child widgets in a grid, either column by column (Vertical) or row by row
 * (Horizontal). A line breaks after MaxPerLine items, or on the layout's own size when MaxPerLine
 * is 0. Each pass first lays children out from the origin going down, then resizes the layout on
 * any axis not held by both anchors. A second loop then shifts every child by the layout pivot.
 * The horizontal pass can cap rows with MaxRowsAmount, deactivating overflow children, and records
 * row widths in _repositionDict so UseCenterAlign can offset each row by its own width.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    [AddComponentMenu("Braredex/UI/Layouts/Grid Layout")]
    [RequireComponent(typeof(UIWidget))]
    [ExecuteInEditMode]
    public partial class GridLayout : BaseLayout
    {
        #region GridFillType enum

        public enum GridFillType
        {
            Vertical,
            Horizontal
        };

        #endregion

        #region Public

        /// <summary>
        /// Selects the pass: Vertical fills columns top to bottom, Horizontal fills rows left to
        /// right.
        /// </summary>
        public GridFillType FillType;

        /// <summary>
        /// Items per column or row. 0 switches to breaking on the layout's height (vertical) or
        /// width (horizontal).
        /// </summary>
        public int MaxPerLine;

        /// <summary>
        /// Row cap for the horizontal pass only; 0 means unlimited.
        /// </summary>
        public int MaxRowsAmount;

        /// <summary>
        /// Выравнивание строки по центру. В этом случае возвращаемая ширина для позиционирования будет идти вычисляться для каждой строки. ImageList так и работает.
        /// </summary>
        public bool UseCenterAlign;

        #endregion

        #region Private

        /// <summary>
        /// Maps the index of a row's last widget to that row's width. It is filled while the
        /// horizontal pass places widgets, read by GetRowWidth in the shift loop, and cleared at
        /// the end of each pass.
        /// </summary>
        private readonly Dictionary<int, float> _repositionDict = new Dictionary<int, float>();

        #endregion

        protected override void RepositionChildren()
        {
            bool isFillVertical = FillType == GridFillType.Vertical;
            if (isFillVertical)
            {
                DoVerticalRepositon();
                return;
            }
            DoHorizontalRepositon();
        }

        /// <summary>
        /// Lays children in columns from the left, each filled from the top, breaking a column after
        /// MaxPerLine items, or on the layout height when MaxPerLine is 0.
        /// </summary>
        private void DoVerticalRepositon()
        {
            int columnItemCount = 0;
            float columnHeight = 0;
            float columnWidth = 0;
            float columnOffset = 0;
            float maxColumnHeight = 0;

            foreach (UIWidget widget in GetChildren())
            {
                if (widget == null || !widget.gameObject.activeSelf)
                    continue;

                Vector2 size = widget.localSize;
                // A column is full by count when MaxPerLine is set. Otherwise it is full when
                // adding this child would reach or pass a positive layout height.
                bool isColumnFull = MaxPerLine > 0
                    ? columnItemCount >= MaxPerLine
                    : LayoutWidget.localSize.y > 0 && columnHeight + size.y >= LayoutWidget.localSize.y;
                // Requiring columnItemCount > 0 lets a single oversized child occupy a column
                // instead of opening an empty one.
                if (isColumnFull && columnItemCount > 0)
                {
                    // Removes the trailing gap added after the column's last child.
                    maxColumnHeight = Mathf.Max(maxColumnHeight, columnHeight - Gap.y);
                    columnOffset += columnWidth + Gap.x;
                    columnHeight = 0;
                    columnWidth = 0;
                    columnItemCount = 0;
                }

                Vector2 pivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
                // Puts the widget's top edge at -columnHeight and its left edge at columnOffset.
                // For example, a centre-pivot 40x20 widget with columnHeight 30 lands at y = 10 -
                // 30 - 20 = -40, spanning -30 to -50.
                SetPosition(widget, size.x * pivotOffset.x + columnOffset, size.y * pivotOffset.y - columnHeight - size.y);

                columnHeight += size.y + Gap.y;
                columnWidth = Mathf.Max(columnWidth, size.x);
                columnItemCount++;
            }
            // Closes the last column the same way, since the loop only closes a column when the
            // next one starts.
            maxColumnHeight = Mathf.Max(maxColumnHeight, columnHeight - Gap.y);
            float totalWidth = columnOffset + columnWidth;

            // Width is written only when the layout is not stretched by both horizontal anchors;
            // height follows the same rule with the vertical anchors.
            if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
                LayoutWidget.SetDimensions((int)totalWidth, LayoutWidget.height);

            if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
                LayoutWidget.SetDimensions(LayoutWidget.width, (int)maxColumnHeight);

            // The children were laid out downward from zero; this moves them by the layout pivot.
            Vector2 delta = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
            foreach (UIWidget widget in GetChildren())
            {
                Vector3 position = widget.transform.localPosition;
                // For example, a top-left layout pivot (0, 1) leaves positions unchanged. A
                // bottom-left pivot (0, 0) lifts every child by maxColumnHeight, so the block
                // spans 0 to the height above the origin.
                SetPosition(widget, position.x - totalWidth * delta.x, position.y - maxColumnHeight * delta.y + maxColumnHeight);
            }
            CallOnRepostion();
        }

        /// <summary>
        /// Fills rows left to right and breaks them by MaxPerLine or layout width. Children past
        /// MaxRowsAmount are queued for deactivation. Then the whole block is shifted by the layout
        /// pivot, using per-row widths when UseCenterAlign is set.
        /// </summary>
        private void DoHorizontalRepositon()
        {
            int rowItemCount = 0;

            // Rows are numbered from 1, so it compares directly against MaxRowsAmount.
            int curRowNumber = 1;

            float curRowWidth = 0;
            float curRowHeight = 0;

            float rowMaxWidth = 0;
            float rowNextOffset = 0;
            float prevRowWidth = 0;

            // Deactivated only after the shift loop, which therefore still moves them.
            var elementsToDeactivate = new List<GameObject>();

            bool needLastRepostion = false;

            int widgetId = 0;
            // Index bound of the last widget to place; it shrinks to widgetId + 1 when the last
            // allowed row cannot take the next widget.
            int children = ChildrenCount;
            foreach (UIWidget widget in GetChildren())
			{
				if (widget == null || !widget.gameObject.activeSelf)
					continue;
				// Once the final widget is handled under a shortened count, every later active
				// widget is queued for deactivation.
				if (needLastRepostion && children != ChildrenCount)
				{
					elementsToDeactivate.Add(widget.gameObject);
					continue;
				}
				bool isExceeded = CheckIsWidthExceeded(widget, curRowWidth);
				if (isExceeded)
				{
					// Opening another row would pass the cap. For example, MaxRowsAmount 2 while
					// on row 2 gives 2 < 3, so this widget is dropped.
					if (MaxRowsAmount > 0 && MaxRowsAmount < curRowNumber + 1)
					{
						elementsToDeactivate.Add(widget.gameObject);
						continue;
					}

					rowMaxWidth = Mathf.Max(rowMaxWidth, curRowWidth);

					// Moves down by the finished row's height plus the vertical gap, then starts a
					// fresh row.
					rowNextOffset += curRowHeight + Gap.y;
					curRowHeight = 0;
					prevRowWidth = curRowWidth;
					curRowWidth = 0;

					curRowNumber++;
				}

				// A row's height is that of its tallest widget.
				curRowHeight = Mathf.Max(widget.localSize.y, curRowHeight);

				Vector2 widgetPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
				// Puts the widget's left edge at curRowWidth and its top edge at -rowNextOffset.
				SetPosition(widget, widget.localSize.x * widgetPivotOffset.x + curRowWidth,
					widget.localSize.y * widgetPivotOffset.y - rowNextOffset - widget.localSize.y);

				curRowWidth += widget.localSize.x;

				// On the last allowed row, if the next widget would not fit, this widget becomes
				// the final one.
				if (MaxRowsAmount > 0 && curRowNumber == MaxRowsAmount && CheckNextChildWidthExceeded(widgetId, curRowWidth))
				{
					children = widgetId + 1;
				}
				// The final widget closes its row without a trailing gap and records the row
				// widths for UseCenterAlign.
				if (widgetId == children - 1 && !needLastRepostion)
				{
					rowNextOffset += curRowHeight;
					rowMaxWidth = Mathf.Max(rowMaxWidth, curRowWidth);

					// Exceeded last element need to correct his size
					if(isExceeded)
					{
						// When this widget opened a new row, the previous row's width, minus its
						// trailing gap, is stored under the previous widget's index.
						_repositionDict[widgetId -1] = prevRowWidth - Gap.x;
					}
					_repositionDict[widgetId] = curRowWidth;
					needLastRepostion = true;
					// With a shortened count, this skips the counter; later widgets are caught by
					// the check at the top of the loop.
					if (children != ChildrenCount)
						continue;
				}
				else
				{
					// The pre-increment runs only when MaxPerLine > 0, because of short-circuit
					// evaluation.
					bool isPerLimitExceeded = MaxPerLine > 0 && ++rowItemCount >= MaxPerLine;
					if (isPerLimitExceeded || isExceeded)
					{
						rowItemCount = 0;
						rowMaxWidth = Mathf.Max(rowMaxWidth, curRowWidth);
						// A count break resets the row here so the next widget starts on a new
						// line. A width break already reset it at the top of this iteration.
						if (!isExceeded)
						{
							rowNextOffset += curRowHeight + Gap.y;
							curRowHeight = 0;
							curRowWidth = 0;
						}
						else
						{
							_repositionDict[widgetId - 1] = prevRowWidth - Gap.x;
						}
					}

					// Adds the horizontal gap after each widget, except when the row was just
					// reset to zero.
					if (Mathf.RoundToInt(curRowWidth) != 0)
						curRowWidth += Gap.x;
				}

				widgetId++;
			}
			if (LayoutWidget.leftAnchor.target == null || LayoutWidget.rightAnchor.target == null)
				LayoutWidget.SetDimensions((int) rowMaxWidth, LayoutWidget.height);

			if (LayoutWidget.topAnchor.target == null || LayoutWidget.bottomAnchor.target == null)
				LayoutWidget.SetDimensions(LayoutWidget.width, (int) rowNextOffset);

			Vector2 delta = NGUIMath.GetPivotOffset(LayoutWidget.pivot);
			widgetId = 0;
			foreach (UIWidget widget in GetChildren())
			{
				// With UseCenterAlign, each widget is shifted by its own row's width; otherwise
				// every row uses the widest row.
				float width = UseCenterAlign ? GetRowWidth(widgetId) : rowMaxWidth;
				var deltaSize = new Vector2(-width * delta.x, -rowNextOffset * delta.y);
				Vector3 originalPos = widget.transform.localPosition;
				// Adding rowNextOffset turns the downward layout into one placed by the pivot. For
				// example, a bottom pivot lifts the block to span 0 to rowNextOffset.
				SetPosition(widget, deltaSize.x + originalPos.x, deltaSize.y + originalPos.y + rowNextOffset);
				widgetId++;
			}
            _repositionDict.Clear();

            foreach (GameObject t in elementsToDeactivate)
            {
                t.SetActive(false);
            }
            CallOnRepostion();
        }

        /// <summary>
        /// An index at or past the last child counts as exceeded, so the final widget always ends
        /// the capped row.
        /// </summary>
        private bool CheckNextChildWidthExceeded(int currentIndex, float currentRowWidth)
        {
            if (currentIndex >= ChildrenCount - 1)
            {
                return true;
            }
            IEnumerable<UIWidget> children = GetChildren();
            UIWidget nextChild = children.ElementAt(currentIndex + 1);
            return nextChild != null && CheckIsWidthExceeded(nextChild, currentRowWidth);
        }

        /// <summary>
        /// A null widget never exceeds the width.
        /// </summary>
        private bool CheckIsWidthExceeded(UIWidget widget, float currentRowWidth)
        {
            if (widget == null)
            {
                return false;
            }
            float totalWidgetWidth = currentRowWidth + widget.localSize.x;
            // Width breaks apply only when MaxPerLine is 0 and the layout width is positive.
            // Reaching the width exactly counts: width 300 with a row of 200 plus a 100-wide
            // widget is exceeded.
            return MaxPerLine == 0 && LayoutWidget.localSize.x > 0 && totalWidgetWidth >= LayoutWidget.localSize.x;
        }

        /// <summary>
        /// Scans entries in enumeration order and returns the width for the first key at or above
        /// id. For example, entries 3→250 and 6→180 give 180 for id 4. Returns 0 when nothing is
        /// recorded.
        /// </summary>
        private float GetRowWidth(int id)
        {
            if(_repositionDict == null || _repositionDict.Count == 0)
                return 0f;
            foreach (var pair in _repositionDict)
            {
                if (id <= pair.Key)
                    return pair.Value;
            }
			return 0f;
		}
    }
}
