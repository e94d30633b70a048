/*
 * Keeps a vertical stack of controls for a sliding window of item indexes. Controls are created
 * through the provider around a start index and are added or removed at either end as content
 * moves. Two parallel linked lists hold the controls and their indexes, with the bottom control
 * first and the top last. Positions are measured upwards from the stack's bottom, and Height is
 * the summed control height. StartLayout must run first; OnContentMoved and OnItemSizeChanged then
 * keep positions, Height and the index bounds consistent and report a y amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    public class VerticalVirtualLayout<T> : LayoutBase<T> where T : class
    {
        /// <summary>
        /// Set to +1 or -1 from FillType, it is the index step from one control to the control
        /// below it.
        /// </summary>
        private int _nextIndex;
        /// <summary>
        /// The first node is the bottom control and the last is the top; _addedElementsIndexes
        /// mirrors it node for node.
        /// </summary>
        private readonly LinkedList<T> _addedElements = new LinkedList<T>();
        private readonly LinkedList<int> _addedElementsIndexes = new LinkedList<int>(); 
        /// <summary>
        /// Set when SetElementsOffset raised Height to DesiredSize.y; while true, OnItemSizeChanged
        /// leaves Height alone.
        /// </summary>
        private bool _heighForcedFitToPanel;

        public override void Clear()
        {
            LinkedListNode<T> node;
            while ((node = _addedElements.First) != null)
            {
                Provider.RemoveControl(node.Value);
                _addedElements.RemoveFirst();
            }
            _addedElementsIndexes.Clear();
            Height = 0;
            Width = 0;
        }

        /// <summary>
        /// Index of the bottom control, or 0 when the window is empty.
        /// </summary>
        public int FirstIndex
        {
            get { return _addedElementsIndexes.Count <= 0 ? 0 : _addedElementsIndexes.First.Value; }
        }

        public override void StartLayout(int index)
        {
            Clear();
            InitIndexOffsets();

            IndexCurrent = IndexEnd = IndexStart = index;
            // offsetRadius visits 0, 1, -1, 2, -2, ..., adding items alternately on each side of
            // index; IsToBottom maps each side to below or above.
            int offsetRadius = 0;
            bool haveTakenAllTheRoom = false;
            bool haveLoadedLastAvailableElement = false;
            int extraItems = 0;
            int noElemetsCounter = 0;
            // Stops after two misses in a row, which is one miss on each side, or once the room is
            // filled and the extras reach the provider's amount. Example: items 50 high,
            // DesiredSize.y 120, 2 extras: radii 0, 1, -1 reach 150, then 2 and -2 are the extras,
            // giving 5 controls.
            while (noElemetsCounter < 2)
            {
                int toIndex = index + offsetRadius;
                T newlyAdded = AddControl(toIndex, IsToBottom(offsetRadius));
                if (newlyAdded != null)
                {
                    noElemetsCounter = 0;
                    if (haveTakenAllTheRoom)
                        extraItems++;
                    if (Height >= DesiredSize.y)
                        haveTakenAllTheRoom = true;
                    if (haveTakenAllTheRoom && extraItems >= Provider.GetAmountOfExtraItems())
                        break;
                }
                else
                {
                    noElemetsCounter++;
                    // The first miss after the room is filled counts as one extra, so reaching an
                    // end of the data uses up part of the extra quota.
                    if (haveTakenAllTheRoom && !haveLoadedLastAvailableElement)
                    {
                        haveLoadedLastAvailableElement = true;
                        extraItems++;
                    }
                }
                offsetRadius = offsetRadius <= 0 ? -1 * offsetRadius + 1 : -1 * offsetRadius;
            }
            if (!Provider.FitContainerToPanel)
                return;
            SetElementsOffset();
        }

        public void SetElementsOffset()
        {
            // A shorter stack has Height raised to DesiredSize.y, and each control gets a y offset
            // of the difference through the provider; for example, 400 - 250 = 150.
            float heightDelta = DesiredSize.y - Height;
            _heighForcedFitToPanel = heightDelta > 0;
            if (!_heighForcedFitToPanel)
                return;
            Height = DesiredSize.y;
            foreach (T el in _addedElements)
            {
                var shift = new Vector3(0, heightDelta, 0);
                Provider.SetControlPositionOffset(el, shift);
            }
        }

        /// <summary>
        /// Grows the item upwards with its bottom edge fixed. The item moves by sizeDelta.y times
        /// its pivot fraction and controls above move by the full delta, while for controls below
        /// the two terms cancel. Example: delta 20 and pivot 0.5 move the item +10, controls above
        /// +20 and controls below 0. Items outside the window return zero.
        /// </summary>
        public override Vector2 OnItemSizeChanged(T item, Vector3 sizeDelta)
        {
            LinkedListNode<T> addedItemNode = _addedElements.Find(item);
            if (addedItemNode == null)
                return Vector2.zero;

            var itemSizeOffset = Provider.GetControlPivotOffset(item);
            float sizeShiftHait = sizeDelta.y * itemSizeOffset.y;

            Vector3 oldPos = Provider.GetControlPosition(item);
            oldPos.y += sizeShiftHait;
            Provider.SetControlPosition(item, oldPos);

            LinkedListNode<T> node = addedItemNode.Next;
            while (node != null)
            {
                Vector3 pos = Provider.GetControlPosition(node.Value);
                Provider.SetControlPosition(node.Value, new Vector3(pos.x, pos.y + sizeShiftHait + sizeDelta.y - sizeDelta.y * itemSizeOffset.y, pos.z));
                node = node.Next;
            }
            node = addedItemNode.Previous;
            while (node != null)
            {
                Vector3 pos = Provider.GetControlPosition(node.Value);
                Provider.SetControlPosition(node.Value, new Vector3(pos.x, pos.y + sizeShiftHait - sizeDelta.y * itemSizeOffset.y, pos.z));
                node = node.Previous;
            }
            if (!_heighForcedFitToPanel)
                Height += sizeDelta.y;
            return new Vector2(0, sizeDelta.y);
        }

        #region Private Methods
        private bool IsToBottom(int radius)
        {
            // Natural fill (+1) sends non-negative radii below and negative ones above; Reverse
            // (-1) flips this, and radius 0 goes below in both.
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

        /// <summary>
        /// A control added below is placed at y 0, and every existing control is raised by its
        /// height; a control added above is placed at y Height. The control joins the matching end
        /// of both lists and updates that end's index bound. A null from the provider adds nothing.
        /// </summary>
        private T AddControl(int toIndex, bool toBottom)
        {
            T add = Provider.AddControl(toIndex);
            if (add != null)
            {

                Provider.SetControlPosition(add, new Vector3(0, toBottom ? 0.0f : Height, 0));
                Vector2 size = Provider.GetControlSize(add);
                Height += size.y;
                Width = Math.Max(size.x, Width);
                if (toBottom)
                {
                    foreach (T c in _addedElements)
                    {
                        ShiftControlPos(c, new Vector2(0, size.y));
                    }
                }
                if (!toBottom)
                {
                    SetStartIndex(toIndex);
                    _addedElements.AddLast(add);
                    _addedElementsIndexes.AddLast(toIndex);
                }
                else
                {
                    SetEndIndex(toIndex);
                    _addedElements.AddFirst(add);
                    _addedElementsIndexes.AddFirst(toIndex);
                }
            }
            return add;
        }

        /// <summary>
        /// Needs a non-empty window. Nothing else moves, because positions are measured from the
        /// bottom.
        /// </summary>
        private void RemoveTopControl()
        {
            T topEl = _addedElements.Last.Value;
            Height = Height - Provider.GetControlSize(topEl).y;
            _addedElements.RemoveLast();
            _addedElementsIndexes.RemoveLast();

            SetStartIndex(_addedElementsIndexes.Count <= 0 ? 0 : _addedElementsIndexes.Last.Value);
            Provider.RemoveControl(topEl);
        }

        /// <summary>
        /// Lowers every remaining control by the removed height so the stack still starts at y 0,
        /// and returns that height.
        /// </summary>
        private float RemoveBotControl()
        {
            T botEl = _addedElements.First.Value;
            float size = Provider.GetControlSize(botEl).y;
            Height -= size;
            


            _addedElements.RemoveFirst();
            _addedElementsIndexes.RemoveFirst();

            foreach (T c in _addedElements)
            {
                Vector3 pos = Provider.GetControlPosition(c);
                pos.y -= size;
                Provider.SetControlPosition(c, pos);
            }

            SetEndIndex(_addedElementsIndexes.Count <= 0 ? 0 : _addedElementsIndexes.First.Value);
            Provider.RemoveControl(botEl);
            return size;
        }

        private void ShiftControlPos(T control, Vector2 offset)
        {
            Vector3 pos = Provider.GetControlPosition(control);
            pos.x += offset.x;
            pos.y += offset.y;
            Provider.SetControlPosition(control, pos);
        }
        #endregion

        /// <summary>
        /// The returned y is the opposite of how far the kept controls moved: adding below raises
        /// them and returns minus the new height, while removals below lower them and return the
        /// summed heights. Moves under 1 unit or an empty window do nothing.
        /// </summary>
        public override Vector2 OnContentMoved(Vector3 offset)
        {
            if (Math.Abs(offset.y) < 1 || _addedElements.Count == 0)
                return new Vector2();

            float offsetShift = 0;
            // For offsets of 1 or more, a control is added below when the bottom one is visible.
            // Hidden controls at the top are then removed, except the one nearest the visible
            // ones.
            if (!IsOffsetFromStartToEnd(offset))
            {
                bool firstVisible = Provider.IsControlVisible(_addedElements.First.Value);
                LinkedListNode<T> lastElement = _addedElements.Last;
                int hideCounter = 0;
                while (lastElement != null && !Provider.IsControlVisible(lastElement.Value))
                {
                    lastElement = lastElement.Previous;
                    hideCounter++;
                }

                if (firstVisible)
                {
                    T addedTop = AddControl(_addedElementsIndexes.First.Value + _nextIndex, true);
                    if (addedTop != null)
                    {
                        offsetShift = -Provider.GetControlSize(addedTop).y;
                    }
                }
                for (; hideCounter > 1; hideCounter--)
                {
                    RemoveTopControl();
                }
            }
            else
            {
                // The mirror case adds a control above when the top one is visible, then removes
                // hidden bottom controls except one.
                if (Provider.IsControlVisible(_addedElements.Last.Value))
                {
                    AddControl(_addedElementsIndexes.Last.Value - _nextIndex, false);
                }
                LinkedListNode<T> firstElement = _addedElements.First;
                int hideCounter = 0;
                while (firstElement != null && !Provider.IsControlVisible(firstElement.Value))
                {
                    firstElement = firstElement.Next;
                    hideCounter++;
                }
                for (; hideCounter > 1; hideCounter--)
                {
                    offsetShift += RemoveBotControl();
                }
            }
            return new Vector2(0,offsetShift);
        }

        #region Private Methods

        /// <summary>
        /// Natural fill gives the top control the lowest index and Reverse gives it the highest, so
        /// in both fills IndexStart receives the lower bound and IndexEnd the higher.
        /// </summary>
        private void SetStartIndex(int index)
        {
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

        #endregion

        /// <summary>
        /// A negative y offset counts as start-to-end; zero and positive offsets do not.
        /// </summary>
        public override bool IsOffsetFromStartToEnd(Vector3 offset)
        {
            return offset.y < 0;
        }
    }
}
