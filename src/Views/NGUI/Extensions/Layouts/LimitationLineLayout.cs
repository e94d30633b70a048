/*
 * Line layout that caps its length at a limiting widget. It measures the ordered children along
 * the line and sizes the layout widget from that sum, clamped to the limit and raised to the
 * minimum size. It then places the children in turn and moves any that end past the limit under an
 * inactive holder child. Parked widgets are kept in a set and added back to each pass's child
 * list, so they are measured again; once they fit, they return next to the widget before them. For
 * sibling-index sorts, the hiding order is kept too, so parked widgets come after the shown ones.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using Assets.Views.Base.Common.Misc.Attributes;

using UnityEngine;



namespace Assets.Views.NGUI.Extensions.Layouts

{

    public class LimitationLineLayout : LineLayout

    {

        /// <summary>
        /// Name of the inactive holder child; Awake reuses it if a child with this name already
        /// exists.
        /// </summary>
        private const string HiddenObjectName = "_hidingObject";

        /// <summary>
        /// Its width or height is the most the line may take; when it is empty, nothing is clamped
        /// or hidden.
        /// </summary>
        public UIWidget  LimitationWidget;



        /// <summary>
        /// Widgets currently parked under the holder; added to each pass's child list so they keep
        /// taking part.
        /// </summary>
        private readonly HashSet<UIWidget> _hiddenObjects = new HashSet<UIWidget>();

        /// <summary>
        /// Order in which parked widgets were hidden in the latest pass, read by HiddenOrder.
        /// </summary>
        private readonly Dictionary<UIWidget, int> _hiddenIndices = new Dictionary<UIWidget, int>();

        private GameObject _hidingObject;



        /// <summary>
        /// The holder must exist before a pass runs, since HideElement does nothing without it.
        /// </summary>
        public void Awake()

        {

            CreateHidingObject();

        }



        protected override void RepositionChildren()

        {

            float maxValue = 0f;

            float sizableSideLength = 0f;

            bool isVerticalAlignment = LayoutType == ControlsLayoutType.Vertical;

            var childIndex = 0;

            var children = new List<UIWidget>(GetChildren());



            if (_hiddenObjects.Count > 0)

                children.AddRange(_hiddenObjects);



            var sort = LayoutWidget.GetComponent<LayoutSort>();

            var comparer = sort == null

                ? new WidgetComparer(true)

                : new WidgetComparer(sort);



            // Shown widgets (key -1) come first, and parked ones follow in hiding order when
            // sorting by sibling index; without a LayoutSort, the comparer orders names ascending.
            var ordered = children.OrderBy(w => HiddenOrder(w, sort)).ThenBy(w => w, comparer);



            foreach (UIWidget widget in ordered)

            {

                if (widget == null || !widget.gameObject.activeSelf)

                    continue;

                // maxValue is the thickness across the line; sizableSideLength sums lengths along
                // it.
                maxValue = Math.Max(maxValue, isVerticalAlignment ? widget.localSize.x : widget.localSize.y);

                sizableSideLength += (isVerticalAlignment) ? widget.localSize.y : widget.localSize.x;

                // A LayoutGap on a widget replaces the normal gap before it; on the first widget
                // it comes on top of StartOffset.
                if (widget.GetComponent<LayoutGap>() != null)

                {

                    sizableSideLength += (isVerticalAlignment) ? widget.GetComponent<LayoutGap>().Gap.y : widget.GetComponent<LayoutGap>().Gap.x;

                    if (childIndex == 0)

                        sizableSideLength += (isVerticalAlignment) ? StartOffset.y : StartOffset.x;

                }

                else if (childIndex != 0)

                {

                    sizableSideLength += (isVerticalAlignment) ? Gap.y : Gap.x;

                }

                else //First

                {

                    sizableSideLength += (isVerticalAlignment) ? StartOffset.y : StartOffset.x;

                }

                childIndex ++;

            }

            // For example, widths 50, 60 and 70 with Gap.x 10 and offsets of 5 at each end give 5
            // + 50 + 10 + 60 + 10 + 70 + 5 = 210, which a limit 150 wide clamps to 150.
            sizableSideLength += isVerticalAlignment ? EndOffset.y : EndOffset.x;



            if (LimitationWidget)

            {

                sizableSideLength = Math.Min(

                    sizableSideLength,

                    isVerticalAlignment ? LimitationWidget.height : LimitationWidget.width);

            }



            var newSize = isVerticalAlignment ? new Vector2(maxValue, sizableSideLength) : new Vector2(sizableSideLength, maxValue);

            // MinRectSize, when set, gives the minimum size instead of MinSize.
            var minSize = new Vector2(

                !MinRectSize ? MinSize.x : MinRectSize.width,

                !MinRectSize ? MinSize.y : MinRectSize.height);



            if (newSize.x < minSize.x)

                newSize.x = minSize.x;



            if (newSize.y < minSize.y)

                newSize.y = minSize.y;



            // An axis anchored at both ends keeps its current size.
            if (LayoutWidget.leftAnchor.target != null && LayoutWidget.rightAnchor.target != null)

                newSize.x = LayoutWidget.width;



            if (LayoutWidget.topAnchor.target != null && LayoutWidget.bottomAnchor.target != null)

                newSize.y = LayoutWidget.height;



            LayoutWidget.SetDimensions((int)newSize.x, (int)newSize.y);



            if (isVerticalAlignment)

            {

                DoVerticalRepositon(sizableSideLength);



                // Only vertical lines stretch to the scroll view: a panel 500 high and a layout
                // 320 high add 180.
                if (ScrollView == null || !FitToScrollViewHeight || ChildrenCount == 0)

                    return;



                var diff = ScrollView.panel.height - LayoutWidget.height;

                if (diff > 0)

                    LayoutWidget.SetDimensions(LayoutWidget.width, LayoutWidget.height + (int)diff);

            }

            else

            {

                DoHorizontalRepositon(sizableSideLength);

            }

        }



        private void DoHorizontalRepositon(float sizableSideLength)

        {

            Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

            float width = Math.Max(LayoutWidget.width, sizableSideLength);

            // Left edge of the line around the pivot: a length of 150 under a centre pivot gives
            // -75.
            float startX = -width * pivotOffset.x;

            float currentPos = startX;

            var isNotFirst = false;

            UIWidget previous = null;
            int position = 0;

            var children = new List<UIWidget>(GetChildren());

            if (_hiddenObjects.Count > 0)

                children.AddRange(_hiddenObjects);



            var sort = LayoutWidget.GetComponent<LayoutSort>();

            var comparer = sort == null

                ? new WidgetComparer(true)

                : new WidgetComparer(sort);



            var ordered = children.OrderBy(w => HiddenOrder(w, sort)).ThenBy(w => w, comparer);



            foreach (UIWidget widget in ordered)

            {

                if (widget == null || !widget.gameObject.activeSelf)

                    continue;



                // StartOffset comes before the first shown widget only, followed by its LayoutGap
                // if it has one; later widgets get a LayoutGap or the normal gap.
                if (!isNotFirst)

                    currentPos += StartOffset.x;



                if (widget.GetComponent<LayoutGap>() != null)

                {

                    currentPos += widget.GetComponent<LayoutGap>().Gap.x;

                }

                else if (isNotFirst)

                {

                    currentPos += Gap.x;

                }

                isNotFirst = true;

                Vector2 wPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);

                Vector2 wSize = widget.localSize;

                // Left edge at currentPos; across the line the widget lines up with the layout
                // pivot, so a centre pivot puts its middle on y = 0.
                float x = (wSize.x * wPivotOffset.x) + currentPos;

                float y = (wSize.y * wPivotOffset.y) - (wSize.y * pivotOffset.y);



                SetPosition(widget, x, y);



                currentPos += wSize.x;



                // Math.Abs(startX) + currentPos is the distance from the left edge to this
                // widget's far end. With startX 0 and the example above, the third widget ends at
                // 205, and 205 + 5 > 150 hides it.
                if (LimitationWidget && Math.Abs(startX) + currentPos + EndOffset.x > LimitationWidget.width)

                {

                    HideElement(widget);
                    // Numbers hidden widgets in the order reached, including ones already parked,
                    // so the next pass keeps that order.
                    _hiddenIndices[widget] = position++;

                }

                else

                {

                    if (LimitationWidget && _hiddenObjects.Contains(widget))

                    {

                        // Once it fits again it goes back under the layout widget. Its sibling
                        // index is set just after the previous widget, or at that widget's index
                        // when the sort has Reverse set.
                        ShowElement(widget);

                        if (previous != null && previous.transform.parent == widget.transform.parent)

                            widget.transform.SetSiblingIndex(previous.transform.GetSiblingIndex() + (sort != null && sort.Reverse ? 0 : 1));

                    }

                }

                previous = widget;

            }

            CallOnRepostion();

        }



        private void DoVerticalRepositon(float sizableSideLength)

        {

            Vector2 pivotOffset = NGUIMath.GetPivotOffset(LayoutWidget.pivot);

            float height = Math.Max(LayoutWidget.height, sizableSideLength);

            // Top edge of the line around the pivot, from which children step down: a height of
            // 200 gives 100 under a centre pivot and 200 under a bottom pivot.
            float startY = height * (1f - pivotOffset.y);

            float currentPos = startY;

            var isNotFirst = false;

            UIWidget previous = null;
            int position = 0;

            var children = new List<UIWidget>(GetChildren());

            if (_hiddenObjects.Count > 0)

                children.AddRange(_hiddenObjects);



            var sort = LayoutWidget.GetComponent<LayoutSort>();

            var comparer = sort == null

                ? new WidgetComparer(true)

                : new WidgetComparer(sort);



            var ordered = children.OrderBy(w => HiddenOrder(w, sort)).ThenBy(w => w, comparer);



            foreach (UIWidget widget in ordered)

            {

                if (widget == null || !widget.gameObject.activeSelf)

                    continue;



                if (!isNotFirst)

                    currentPos -= StartOffset.y;



                if (widget.GetComponent<LayoutGap>() != null)

                {

                    currentPos -= widget.GetComponent<LayoutGap>().Gap.y;

                }

                else if (isNotFirst)

                {

                    currentPos -= Gap.y;

                }

                isNotFirst = true;

                Vector2 wPivotOffset = NGUIMath.GetPivotOffset(widget.pivot);

                Vector2 wSize = widget.localSize;

                float x = (wSize.x * wPivotOffset.x) - (wSize.x * pivotOffset.x);

                float y = -(wSize.y * wPivotOffset.y) + currentPos;



                SetPosition(widget, x, y);



                currentPos -= wSize.y;



                // Same limit test as the horizontal pass, measured downward from the top edge.
                if (LimitationWidget && Math.Abs(startY) - currentPos + EndOffset.y > LimitationWidget.height)

                {

                    HideElement(widget);
                    _hiddenIndices[widget] = position++;

                }

                else

                {

                    if (LimitationWidget && _hiddenObjects.Contains(widget))

                    {

                        ShowElement(widget);

                        if (previous != null && previous.transform.parent == widget.transform.parent)

                            widget.transform.SetSiblingIndex(previous.transform.GetSiblingIndex() + (sort != null && sort.Reverse ? 0 : 1));

                    }

                }

                previous = widget;

            }

            CallOnRepostion();

        }



        private void CreateHidingObject()

        {

            // Reuses an existing holder and makes sure it is inactive.
            Transform hiddenObject = gameObject.transform.FindChild(HiddenObjectName);

            if (hiddenObject != null)

            {

                if (hiddenObject.gameObject.activeSelf)

                    hiddenObject.gameObject.SetActive(false);

                _hidingObject = hiddenObject.gameObject;

                return;

            }

            _hidingObject = new GameObject(HiddenObjectName);

            _hidingObject.transform.SetParent(gameObject.transform, false);

            // Kept inactive, so parked widgets are not shown while their own activeSelf stays
            // true, which is what the passes check.
            _hidingObject.SetActive(false);

        }



        private void HideElement(UIWidget widget)

        {

            // Hiding a widget twice, or before the holder exists, does nothing.
            if (_hiddenObjects.Contains(widget) || _hidingObject == null)

                return;



            _hiddenObjects.Add(widget);

            // Passing false keeps the local position just set rather than the world position.
            widget.transform.SetParent(_hidingObject.transform, false);

        }



        private void ShowElement(UIWidget widget)

        {

            if (!_hiddenObjects.Contains(widget) || _hidingObject == null)

                return;



            _hiddenObjects.Remove(widget);

            _hiddenIndices.Remove(widget);

            // Returns to LayoutWidget's transform, keeping the local position set during this
            // pass.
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

            return sort is LayoutSortBySiblingIndex && widget != null && _hiddenIndices.TryGetValue(widget, out index) ? index : -1;

        }

    }

}
