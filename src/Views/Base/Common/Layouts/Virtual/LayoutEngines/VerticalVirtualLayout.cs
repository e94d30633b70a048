/*
 * Keeps only a window of list controls around the visible area, stacked in one column.
 * VerticalVirtualLayout holds parallel linked lists of controls and their item indexes, ordered
 * bottom (First) to top (Last), with the bottom control at y 0 and y growing upward. StartLayout
 * clears the lists and fills outward from a start index until DesiredSize.y plus extra items is
 * covered or items run out. OnContentMoved then adds a control at one edge and trims hidden ones
 * at the other as content scrolls, and OnItemSizeChanged restacks the controls after a resize.
 * Every control is created, removed, measured and placed through Provider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Common.Layouts.Virtual.LayoutEngines
{
    public abstract class LayoutBase<T> where T : class
    {
        public IControlProvider<T> Provider;
        public Vector2 DesiredSize;
        public ControlsFillType FillType;

        public float Width { get; protected set; }
        public float Height { get; protected set; }

        public int IndexStart { get; protected set; }
        public int IndexCurrent { get; protected set; }
        public int IndexEnd { get; protected set; }

        public abstract void Clear();
        public abstract void StartLayout(int index);
        public abstract Vector2 OnItemSizeChanged(T item, Vector3 sizeDelta);
        public abstract Vector2 OnContentMoved(Vector3 offset);
        public abstract bool IsOffsetFromStartToEnd(Vector3 offset);
    }

    public class VerticalVirtualLayout<T> : LayoutBase<T> where T : class
    {
        /// <summary>
        /// This is the index step from a control to the one below it: +1 for Natural and -1 for
        /// Reverse, set by InitIndexOffsets on each StartLayout.
        /// </summary>
        private int _nextIndex;
        /// <summary>
        /// Node k here shows the item whose index is node k of _addedElementsIndexes; both lists
        /// run bottom to top.
        /// </summary>
        private readonly LinkedList<T> _addedElements = new LinkedList<T>();
        private readonly LinkedList<int> _addedElementsIndexes = new LinkedList<int>();
        /// <summary>
        /// Set when SetElementsOffset has padded Height up to DesiredSize.y; while it is set,
        /// OnItemSizeChanged leaves Height alone.
        /// </summary>
        private bool _heighForcedFitToPanel;

        public VerticalVirtualLayout()
        {
        }

        public int FirstIndex
        {
            get { return _addedElementsIndexes.Count > 0 ? _addedElementsIndexes.First.Value : 0; }
        }

        public override void Clear()
        {
            // Releases the controls from bottom to top; IndexStart, IndexEnd and the fit flag keep
            // their values.
            while (_addedElements.First != null)
            {
                Provider.RemoveControl(_addedElements.First.Value);
                _addedElements.RemoveFirst();
            }
            _addedElementsIndexes.Clear();
            Height = 0;
            Width = 0;
        }

        public override void StartLayout(int index)
        {
            Clear();
            InitIndexOffsets();

            var loopIndex = 0;
            IndexCurrent = IndexEnd = IndexStart = index;
            var extraItemsToAdd = 0;
            var filled = false;
            var extraFilled = false;
            var wasntExist = 0;
            // wasntExist counts consecutive misses, so the loop ends when both sides miss in a
            // row. It also ends once Height has reached DesiredSize.y and extraItemsToAdd reaches
            // Provider.GetAmountOfExtraItems(): with 2, two more successful adds end it, and with
            // 0 the add that fills it ends it.
            while (wasntExist < 2)
            {
                int newIndex = index + loopIndex;
                T elem = AddControl(newIndex, IsToBottom(loopIndex));
                if (elem != null)
                {
                    wasntExist = 0;
                    if (filled)
                    {
                        extraItemsToAdd++;
                    }
                    if (Height >= DesiredSize.y)
                    {
                        filled = true;
                    }
                    if (filled && extraItemsToAdd >= Provider.GetAmountOfExtraItems())
                    {
                        break;
                    }
                }
                else
                {
                    wasntExist++;
                    // Only the first miss after filling counts as an extra item.
                    if (filled && !extraFilled)
                    {
                        extraFilled = true;
                        extraItemsToAdd++;
                    }
                }
                // loopIndex runs 0, 1, -1, 2, -2, 3 and so on; with Natural fill positive offsets
                // go to the bottom and negative ones to the top, and Reverse swaps this.
                loopIndex = loopIndex > 0 ? -1*loopIndex : -1*loopIndex + 1;
            }
            if (!Provider.FitContainerToPanel)
            {
                return;
            }
            SetElementsOffset();
        }

        public void SetElementsOffset()
        {
            // Content shorter than the panel is raised by the gap: DesiredSize.y 500 and Height
            // 320 give delta 180, so Height becomes 500 and each control gets offset (0, 180).
            float delta = DesiredSize.y - Height;
            _heighForcedFitToPanel = delta > 0;
            if (!_heighForcedFitToPanel)
            {
                return;
            }
            Height = DesiredSize.y;
            foreach (T item in _addedElements)
            {
                var offset = new Vector3(0, delta);
                Provider.SetControlPositionOffset(item, offset);
            }
        }

        public override Vector2 OnItemSizeChanged(T item, Vector3 sizeDelta)
        {
            LinkedListNode<T> node = _addedElements.Find(item);
            if (node == null)
            {
                return Vector2.zero;
            }
            // The item moves by sizeDelta.y times its pivot y, controls above it by the full
            // sizeDelta.y, and controls below it by 0, since their terms cancel. For example,
            // pivot y 0.5 and a growth of 20 move the item up 10 and the controls above it up 20.
            Vector2 itemPivotOffset = Provider.GetControlPivotOffset(item);
            float posKoef = sizeDelta.y*itemPivotOffset.y;

            Vector3 resultPos = Provider.GetControlPosition(item);
            resultPos.y += posKoef;
            Provider.SetControlPosition(item, resultPos);

            for (LinkedListNode<T> temp = node.Next; temp != null; temp = temp.Next)
            {
                Vector3 tempPos = Provider.GetControlPosition(temp.Value);
                Provider.SetControlPosition(temp.Value,
                    new Vector3(tempPos.x, tempPos.y + posKoef + sizeDelta.y - sizeDelta.y*itemPivotOffset.y, tempPos.z));
            }

            for (var temp = node.Previous; temp != null; temp = temp.Previous)
            {
                Vector3 tempPos = Provider.GetControlPosition(temp.Value);
                Provider.SetControlPosition(temp.Value,
                    new Vector3(tempPos.x, tempPos.y + posKoef - sizeDelta.y*itemPivotOffset.y, tempPos.z));
            }
            if (!_heighForcedFitToPanel)
            {
                Height += sizeDelta.y;
            }
            // Returns sizeDelta.y even when the fit flag kept Height unchanged.
            return new Vector2(0, sizeDelta.y);
        }

        private bool IsToBottom(int radius)
        {
            // True when the offset from the start index points to the bottom for the current fill
            // type; offset 0 counts as bottom.
            return _nextIndex*radius >= 0;
        }

        private void InitIndexOffsets()
        {
            switch (FillType)
            {
                case ControlsFillType.Natural:
                    _nextIndex = 1;
                    break;
                case ControlsFillType.Reverse:
                    _nextIndex = -1;
                    break;
            }
        }

        private T AddControl(int toIndex, bool toBottom)
        {
            T elem = Provider.AddControl(toIndex);
            if (elem != null)
            {
                // A new bottom control goes at y 0 and lifts every existing control by its height;
                // a new top control goes at the current Height.
                Provider.SetControlPosition(elem, new Vector3(0, toBottom ? 0 : Height, 0));
                Vector2 size = Provider.GetControlSize(elem);
                Height += size.y;
                // Width only grows, taking the widest control added since Clear.
                Width = Math.Max(size.x, Width);
                if (toBottom)
                {
                    foreach (T contrlMove in _addedElements)
                    {
                        ShiftControlPos(contrlMove, new Vector2(0, size.y));
                    }
                }
                // Top additions go at Last and bottom ones at First; SetStartIndex and SetEndIndex
                // map top and bottom onto IndexStart or IndexEnd by FillType.
                if (!toBottom)
                {
                    SetStartIndex(toIndex);
                    _addedElements.AddLast(elem);
                    _addedElementsIndexes.AddLast(toIndex);
                }
                else
                {
                    SetEndIndex(toIndex);
                    _addedElements.AddFirst(elem);
                    _addedElementsIndexes.AddFirst(toIndex);
                }
            }
            return elem;
        }

        private void RemoveTopControl()
        {
            T first = _addedElements.Last.Value;
            Height -= Provider.GetControlSize(first).y;
            _addedElements.RemoveLast();
            _addedElementsIndexes.RemoveLast();
            // The new top control's index is recorded, or 0 when the list is empty.
            SetStartIndex(_addedElementsIndexes.Count > 0 ? _addedElementsIndexes.Last.Value : 0);
            Provider.RemoveControl(first);
        }

        private float RemoveBotControl()
        {
            T last = _addedElements.First.Value;
            float height = Provider.GetControlSize(last).y;
            Height -= height;
            _addedElements.RemoveFirst();
            _addedElementsIndexes.RemoveFirst();
            // The remaining controls drop by the removed height, so the new bottom control sits at
            // y 0.
            foreach (T contrl in _addedElements)
            {
                Vector3 contrlPos = Provider.GetControlPosition(contrl);
                contrlPos.y -= height;
                Provider.SetControlPosition(contrl, contrlPos);
            }
            SetEndIndex(_addedElementsIndexes.Count > 0 ? _addedElementsIndexes.First.Value : 0);
            Provider.RemoveControl(last);
            return height;
        }

        private void ShiftControlPos(T control, Vector2 offset)
        {
            Vector3 pos = Provider.GetControlPosition(control);
            pos.x += offset.x;
            pos.y += offset.y;
            Provider.SetControlPosition(control, pos);
        }

        public override Vector2 OnContentMoved(Vector3 offset)
        {
            // A move of less than one unit, or an empty list, changes nothing.
            if (((Math.Abs(offset.y) < 1) || (_addedElements.Count == 0)))
            {
                return new Vector2();
            }
            float deltaYOffset = 0;
            if (!IsOffsetFromStartToEnd(offset))
            {
                // For upward moves, one item is added below a visible bottom control. Of the
                // hidden controls counted from the top down, all but one are removed, which leaves
                // one hidden control above the visible ones.
                bool lastVisible = Provider.IsControlVisible(_addedElements.First.Value);
                LinkedListNode<T> firstVisibleElement = _addedElements.Last;
                int removeAmount = 0;
                while ((firstVisibleElement != null) && !Provider.IsControlVisible(firstVisibleElement.Value))
                {
                    firstVisibleElement = firstVisibleElement.Previous;
                    removeAmount++;
                }
                if (lastVisible)
                {
                    T addedElementOnBottom = AddControl(_addedElementsIndexes.First.Value + _nextIndex, true);
                    if (addedElementOnBottom != null)
                    {
                        // Adding below lifted the other controls by this height, and the result
                        // reports that shift negated.
                        deltaYOffset = -Provider.GetControlSize(addedElementOnBottom).y;
                    }
                }
                for (; removeAmount > 1; removeAmount--)
                {
                    RemoveTopControl();
                }
            }
            else
            {
                // For downward moves this mirrors the branch above: one item is added above a
                // visible top control, and all but one of the hidden controls counted from the
                // bottom are removed. The summed heights equal the downward shift applied.
                if (Provider.IsControlVisible(_addedElements.Last.Value))
                {
                    AddControl(_addedElementsIndexes.Last.Value - _nextIndex, false);
                }
                LinkedListNode<T> firstVisibleElement = _addedElements.First;
                int removeAmount = 0;
                while ((firstVisibleElement != null) && !Provider.IsControlVisible(firstVisibleElement.Value))
                {
                    firstVisibleElement = firstVisibleElement.Next;
                    removeAmount++;
                }
                for (; removeAmount > 1; removeAmount--)
                {
                    deltaYOffset += RemoveBotControl();
                }
            }
            return new Vector2(0, deltaYOffset);
        }

        private void SetStartIndex(int index)
        {
            // Fill types other than Natural and Reverse leave both indexes unchanged.
            switch (FillType)
            {
                case ControlsFillType.Natural:
                    IndexStart = index;
                    break;
                case ControlsFillType.Reverse:
                    IndexEnd = index;
                    break;
            }
        }

        private void SetEndIndex(int index)
        {
            switch (FillType)
            {
                case ControlsFillType.Natural:
                    IndexEnd = index;
                    break;
                case ControlsFillType.Reverse:
                    IndexStart = index;
                    break;
            }
        }

        public override bool IsOffsetFromStartToEnd(Vector3 offset)
        {
            // OnContentMoved takes its top-adding branch when this is true.
            return offset.y < 0;
        }
    }
}
