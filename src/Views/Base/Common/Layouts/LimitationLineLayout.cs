/*
 * A LineLayout whose length is capped by LimitationWidget. Children that would run past the limit
 * are reparented under an inactive holder object and remembered, then brought back when room
 * appears. Each pass merges the current children with the hidden set and orders them, sums their
 * lengths to size the layout, then places them, hiding or showing each as it goes. Hiding needs
 * the holder that Awake creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    public class LimitationLineLayout : LineLayout
    {
        #region Приватные поля

        /// <summary>
        /// When unset, nothing is hidden and the length is not capped.
        /// </summary>
        public UIWidget LimitationWidget;

        /// <summary>
        /// Inactive holder object; widgets reparented under it are not shown in the scene.
        /// </summary>
        private GameObject _hidingObject;

        /// <summary>
        /// Hidden widgets; each pass adds them back to its list so they can be measured and shown
        /// again.
        /// </summary>
        private readonly HashSet<UIWidget> _hiddenObjects = new HashSet<UIWidget>();

        /// <summary>
        /// Order in which widgets were hidden, numbered from 0 within each placement pass, for
        /// HiddenOrder.
        /// </summary>
        private readonly Dictionary<UIWidget, int> _hiddenIndices = new Dictionary<UIWidget, int>();

        #endregion

        #region Приватные методы

        public void Awake()
        {
            CreateHidingObject();
        }

        protected override void RepositionChildren()
        {
            float sizableSideLength = 0;
            float targetedSideLength = 0;

            bool vertical = LayoutType == ControlsLayoutType.Vertical;

            int index = 0;

            var widgets = new List<UIWidget>(GetChildren());

            if (_hiddenObjects.Count > 0)
                widgets.AddRange(_hiddenObjects);

            LayoutSort sort = LayoutWidget.GetComponent<LayoutSort>();
            var comparer = sort != null ? new WidgetComparer(sort) : new WidgetComparer(reverse: true);
            // HiddenOrder is -1 for every widget unless sorting by sibling index, in which case
            // shown widgets come first and hidden ones follow in hide order. The default comparer
            // orders names ascending: "1", "2", "10".
            foreach (UIWidget widget in widgets.OrderBy(w => HiddenOrder(w, sort)).ThenBy(w => w, comparer))
            {
                if (widget == null || !widget.gameObject.activeSelf)
                    continue;
                sizableSideLength = Math.Max(sizableSideLength, vertical ? widget.localSize.x : widget.localSize.y);
                targetedSideLength += vertical ? widget.localSize.y : widget.localSize.x;

                LayoutGap gap = widget.GetComponent<LayoutGap>();
                if (gap != null)
                {
                    targetedSideLength += vertical ? gap.Gap.y : gap.Gap.x;
                    // A first widget with a LayoutGap still gets StartOffset; one without gets
                    // StartOffset instead of a gap.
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

            if (LimitationWidget)
            {
                // For example, content of 520 with a limitation width of 400 becomes 400.
                targetedSideLength = Math.Min(targetedSideLength, (vertical ? LimitationWidget.height : LimitationWidget.width));
            }

            Vector2 contentSize = vertical ? new Vector2(sizableSideLength, targetedSideLength) : new Vector2(targetedSideLength, sizableSideLength);

            // MinRectSize's size, when set, replaces MinSize as the floor.
            var boundaries = new Vector2(MinRectSize ? MinRectSize.width : MinSize.x,
                MinRectSize ? MinRectSize.height : MinSize.y);

            if (contentSize.x < boundaries.x)
            {
                contentSize.x = boundaries.x;
            }
            if (contentSize.y < boundaries.y)
            {
                contentSize.y = boundaries.y;
            }

            // An axis stretched by both anchors keeps its anchored size.
            if (LayoutWidget.leftAnchor.target != null &&
                     LayoutWidget.rightAnchor.target != null) contentSize.x = LayoutWidget.width;
            if (LayoutWidget.topAnchor.target != null &&
                LayoutWidget.bottomAnchor.target != null) contentSize.y = LayoutWidget.height;

            LayoutWidget.SetDimensions((int)contentSize.x, (int)contentSize.y);

            if (vertical)
            {
                DoVerticalRepositon(targetedSideLength);
                if (ScrollView == null || !FitToScrollViewHeight || ChildrenCount == 0)
                    return;
                // Grows the layout to fill the scroll view panel's empty height.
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

            // Takes the larger of layout width and content length, so the pivot offsets use the
            // full width.
            float targetedSideLength = Math.Max(LayoutWidget.width, sizableSideLength);

            // For example, a centre pivot with width 400 starts at -200.
            float startPivotPosition = -targetedSideLength * delta.x;
            float widgetSideLengthfilled = startPivotPosition;

            bool first = true;
            UIWidget previous = null;
            int position = 0;

            var widgets = new List<UIWidget>(GetChildren());

            if (_hiddenObjects.Count > 0)
                widgets.AddRange(_hiddenObjects);
            
            LayoutSort sort = LayoutWidget.GetComponent<LayoutSort>();
            var comparer = sort != null ? new WidgetComparer(sort) : new WidgetComparer(reverse: true);
			foreach (UIWidget widget in widgets.OrderBy(w => HiddenOrder(w, sort)).ThenBy(w => w, comparer))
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
				float posX = widgetLocalSize.x * widgetPivotOffset.x + widgetSideLengthfilled;
				float posY = widgetLocalSize.y * widgetPivotOffset.y - widgetLocalSize.y * delta.y;

				SetPosition(widget, posX, posY);
				widgetSideLengthfilled += widgetLocalSize.x;

				// |start| + filled is the length used from the start edge. For example, with a
				// left pivot, limit 400 and EndOffset 10, a widget ending at 395 gives 405 > 400,
				// so it is hidden.
				if (LimitationWidget && Math.Abs(startPivotPosition) + widgetSideLengthfilled + EndOffset.x > LimitationWidget.width)
				{
					HideElement(widget);
					// Records the hide order for HiddenOrder.
					_hiddenIndices[widget] = position++;
				}
				else if (LimitationWidget && _hiddenObjects.Contains(widget))
				{
					ShowElement(widget);
					if (previous != null && previous.transform.parent == widget.transform.parent)
						widget.transform.SetSiblingIndex(previous.transform.GetSiblingIndex() + (sort != null && sort.Reverse ? 0 : 1));
				}
				previous = widget;
			}
            CallOnRepostion();
        }

        private void DoVerticalRepositon(float sizableSideLength)
        {
            Vector2 delta = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

            float targetedSideLength = Math.Max(LayoutWidget.height, sizableSideLength);

            // The vertical run starts at the top edge. For example, height 400 with a centre pivot
            // starts at 200; with a top pivot it starts at 0.
            float startPivotPosition = targetedSideLength * (1f - delta.y);
            float widgetSideLengthfilled = startPivotPosition;

            bool first = true;
            UIWidget previous = null;
            int position = 0;

            var widgets = new List<UIWidget>(GetChildren());

            if (_hiddenObjects.Count > 0)
                widgets.AddRange(_hiddenObjects);

			LayoutSort sort = LayoutWidget.GetComponent<LayoutSort>();
			var comparer = sort != null ? new WidgetComparer(sort) : new WidgetComparer(reverse: true);
			foreach (UIWidget widget in widgets.OrderBy(w => HiddenOrder(w, sort)).ThenBy(w => w, comparer))
			{
				if (widget == null || !widget.gameObject.activeSelf)
					continue;

				if (first)
					widgetSideLengthfilled -= StartOffset.y;

				LayoutGap gap = widget.GetComponent<LayoutGap>();
				if (gap != null)
				{
					widgetSideLengthfilled -= gap.Gap.y;
				}
				else if (!first)
				{
					widgetSideLengthfilled -= Gap.y;
				}
				first = false;

				Vector2 widgetPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
				Vector2 widgetLocalSize = widget.localSize;
				float posX = widgetLocalSize.x * widgetPivotOffset.x - widgetLocalSize.x * delta.x;
				// Widgets stack downward, each with its top edge at the filled mark.
				float posY = -widgetLocalSize.y * (widgetPivotOffset.y) + widgetSideLengthfilled;

				SetPosition(widget, posX, posY);
				widgetSideLengthfilled -= widgetLocalSize.y;

				// For a start at or above zero, |start| - filled is the height used from the top.
				if (LimitationWidget && Math.Abs(startPivotPosition) - widgetSideLengthfilled + EndOffset.y > LimitationWidget.height)
				{
					HideElement(widget);
					_hiddenIndices[widget] = position++;
				}
				else if (LimitationWidget && _hiddenObjects.Contains(widget))
				{
					ShowElement(widget);
					if (previous != null && previous.transform.parent == widget.transform.parent)
						widget.transform.SetSiblingIndex(previous.transform.GetSiblingIndex() + (sort != null && sort.Reverse ? 0 : 1));
				}
				previous = widget;
			}
            CallOnRepostion();
        }

        private void CreateHidingObject()
        {
            // The holder starts inactive as a child of this object.
            _hidingObject = new GameObject("HidingObject");
            _hidingObject.transform.SetParent(gameObject.transform, false);
            _hidingObject.SetActive(false);
        }

        private void HideElement(UIWidget widget)
        {
            // Does nothing when the widget is already hidden or the holder is not yet created.
            if (_hiddenObjects.Contains(widget) || _hidingObject == null)
                return;
            _hiddenObjects.Add(widget);
            widget.transform.SetParent(_hidingObject.transform, false);
        }

        private void ShowElement(UIWidget widget)
        {
            if (!_hiddenObjects.Contains(widget) || _hidingObject == null)
                return;
            _hiddenObjects.Remove(widget);
            _hiddenIndices.Remove(widget);
            // Reparents the widget back under the layout widget's object and drops its hide index.
            widget.transform.SetParent(LayoutWidget.gameObject.transform, false);
        }

        /// <summary>
        /// Only a sibling-index sort needs this: a hidden widget's own sibling index counts under
        /// the holder, so it keeps its place in the last pass, after the shown ones. Names, which
        /// the other sort reads, do not change when a widget is hidden.
        /// </summary>
        private int HiddenOrder(UIWidget widget, LayoutSort sort)
        {
            int index;
            // -1 sorts shown widgets ahead of every hide index, which starts at 0.
            return sort is LayoutSortBySiblingIndex && widget != null && _hiddenIndices.TryGetValue(widget, out index) ? index : -1;
        }

        #endregion
    }
}
