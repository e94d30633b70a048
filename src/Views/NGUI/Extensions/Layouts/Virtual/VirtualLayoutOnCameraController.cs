/*
 * Shows a long vertical list by binding the Template to collection entries only near a draggable
 * camera's view, recycling hidden instances through a pool as the view moves. Each update converts
 * the camera position into this layout's space and forces a revalidation once the view top or
 * bottom leaves the border ranges recorded at the last layout. RepositionChildren trims or adds
 * items above, lays out the live items top to bottom, and adds items below. It then sizes the
 * layout widget and springs the camera back when it is dragged past either end. Set
 * CollectionContexts before ItemIndexSelected, because the selection clamp reads the collection
 * count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Extensions.Bindings;
using Assets.Views.NGUI.Extensions.Bindings.Collections;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts.Virtual
{
    [AddComponentMenu("Braredex/UI/Layouts/Virtual Layout On Camera Controller")]
    public class VirtualLayoutOnCameraController : BaseLayout, IItemPostInitProvider
    {
        /// <summary>
        /// Layout state of one instance: its widget and data context, the collection index it shows
        /// (-1 while pooled), and its height and bottom edge y as last placed.
        /// </summary>
        private class ItemData
        {
            public UIWidget Widget;
            public ItemDataContext Idc;
            public int Index;
            public float Height;
            public Vector3 Position;
        }

        /// <summary>
        /// Two lookups onto the same ItemData objects, one by instance and one by collection index.
        /// Count reports the instance side, which includes pooled instances, because pooling
        /// changes the ItemData instead of removing its entries.
        /// </summary>
        private class ObjectsMap
        {
            private readonly Dictionary<GameObject, ItemData> _objects = new Dictionary<GameObject, ItemData>();
            private readonly Dictionary<int, ItemData> _indexes = new Dictionary<int, ItemData>();

            public ItemData this[int index]
            {
                get { return _indexes[index]; }
                set { _indexes[index] = value; }
            }

            public ItemData this[GameObject go]
            {
                get { return _objects[go]; }
                set { _objects[go] = value; }
            }

            public int Count
            {
                get { return _objects.Count; }
            }

            internal bool TryGetValue(GameObject go, out ItemData data)
            {
                return _objects.TryGetValue(go, out data);
            }

            internal bool TryGetValue(int index, out ItemData item)
            {
                return _indexes.TryGetValue(index, out item);
            }

            internal void Clear()
            {
                _objects.Clear();
                _indexes.Clear();
            }
        }

        /// <summary>
        /// Duration in seconds of the TweenPosition that springs the camera back when it is dragged
        /// past the first or last item.
        /// </summary>
        private const float SpringTime = 0.2f;

        /// <summary>
        /// Its position defines the visible window, and CalculateContainerItemsSize tweens it to
        /// pull it back inside the list.
        /// </summary>
        public DraggableCamera Camera;

        /// <summary>
        /// Its height is the view height: the view top is the camera's local y plus half this
        /// height, and the view bottom lies one height below that.
        /// </summary>
        public UIWidget CameraRect;

        /// <summary>
        /// Kept at the view top on each update, and given CameraRect's height whenever that size
        /// changes.
        /// </summary>
        public UIWidget CameraDragContainer;

        /// <summary>
        /// Prefab cloned by AddItem when the pool has nothing left to reuse.
        /// </summary>
        public GameObject Template;

        /// <summary>
        /// Number of items kept beyond the visible area on each side. Trimming above waits until at
        /// least twice this many items lie wholly above the view.
        /// </summary>
        public int ExtraItemsValue;

        /// <summary>
        /// Source of the item contexts; while it is null, RepositionChildren does nothing.
        /// </summary>
        private IContextCollection _сollectionContexts;

        /// <summary>
        /// Index of the first laid-out item (inclusive).
        /// </summary>
        private int _itemIndexStart;

        /// <summary>
        /// One past the index of the last laid-out item; AddItemsBelow binds this index next.
        /// </summary>
        private int _itemIndexEnd;

        /// <summary>
        /// Last valid collection index, which is -1 for an empty collection.
        /// </summary>
        private int _itemIndexMax;

        private int _itemIndexSelected;

        /// <summary>
        /// Y of the top edge of the first item in layout space; y decreases downward through the
        /// list.
        /// </summary>
        private float _itemPositionStart;

        /// <summary>
        /// Y of the bottom edge of the last laid-out item.
        /// </summary>
        private float _itemPositionEnd;

        /// <summary>
        /// View top and bottom in layout space, refreshed by UpdateViewPositions.
        /// </summary>
        private float _viewPositionStart;

        private float _viewPositionEnd;

        /// <summary>
        /// Range taken from the first item that reaches below the view top: from its bottom edge
        /// (End) up to its top edge plus Gap.y (Start). The view top may move inside it without a
        /// relayout.
        /// </summary>
        private float _borderTopPositionStart;

        private float _borderTopPositionEnd;

        /// <summary>
        /// The same range, taken from the item that crosses the view bottom.
        /// </summary>
        private float _borderBottomPositionStart;

        private float _borderBottomPositionEnd;

        private Vector3 _cameraPosInLocal;

        private readonly ObjectsMap _instancesMap = new ObjectsMap();

        private int _itemIndexScrollTo = -1;

        /// <summary>
        /// Hidden instances waiting for reuse; ReuseOrAdd takes them from the end.
        /// </summary>
        private readonly List<GameObject> _pool = new List<GameObject>();

        /// <summary>
        /// The running spring-back tween, kept so CameraMoveStop can halt it before another one
        /// starts.
        /// </summary>
        private TweenPosition _tween;

        /// <summary>
        /// Raised only for newly instantiated items, never for instances taken from the pool.
        /// </summary>
        public event OnInitGameObjectDelegate ItemPostInit;

        /// <summary>
        /// The count fixed here bounds AddItemsBelow and the selection clamp. An empty collection
        /// gives a maximum index of -1.
        /// </summary>
        public IContextCollection CollectionContexts
        {
            set
            {
                _сollectionContexts = value;
                _itemIndexMax = _сollectionContexts.Count - 1;
            }
        }

        /// <summary>
        /// Setting this clamps the value into the collection range, pools any laid-out items and
        /// makes the next layout start at the selected item.
        /// </summary>
        public int ItemIndexSelected
        {
            get { return _itemIndexSelected; }
            set
            {
                _itemIndexSelected = value;
                CalculateStartIndex();
            }
        }

        /// <summary>
        /// Yields child widgets that still exist, skipping destroyed ones through Unity's object
        /// truth test; pooled instances are included.
        /// </summary>
        public IEnumerable<GameObject> GetExistingObjects()
        {
            foreach (var widget in GetChildren())
            {
                if (widget)
                    yield return widget.gameObject;
            }
        }

        /// <summary>
        /// Alpha mode is turned on here, so pooling hides items with zero alpha instead of
        /// deactivating them. CameraRect is required because its size drives the drag container.
        /// </summary>
        protected override void OnStarting()
        {
            base.OnStarting();
            ConsiderWidgetsAlpha = true;
            if (CameraRect == null)
                throw new InvalidOperationException("There are no CameraRect!");
            CameraRect.OnSizeChanged += OnCameraRectSizeChanged;
        }

        private void OnCameraRectSizeChanged()
        {
            if (CameraDragContainer == null)
                throw new InvalidOperationException("There are no CameraDragContainer!");
            CameraDragContainer.height = CameraRect.height;
        }

        /// <summary>
        /// Detaches the handler added in OnStarting.
        /// </summary>
        protected virtual void OnDestroy()
        {
            CameraRect.OnSizeChanged -= OnCameraRectSizeChanged;
        }

        /// <summary>
        /// Returns to an empty list at index 0: every child is pooled, the layout widget collapses
        /// and the camera moves so its view top sits at y 0. The border ranges keep their old
        /// values.
        /// </summary>
        public void Reset()
        {
            _itemIndexStart = 0;
            _itemIndexEnd = 0;
            _itemPositionStart = 0;
            _itemPositionEnd = 0;
            _viewPositionStart = 0;
            _viewPositionEnd = 0;

            foreach (var child in GetChildren())
            {
                MoveToPoolItem(child.gameObject);
            }

            LayoutWidget.height = 0;
            Camera.transform.localPosition = CalculateCameraLocalPosition(0);
        }

        /// <summary>
        /// Positions are truncated to whole units before comparing, so sub-unit drift does not
        /// trigger a relayout. Example: with a top border End of -210 and Start of -100, a view top
        /// of -150 keeps the top check true, while -90 fails it and forces validation.
        /// </summary>
        protected override void OnUpdating()
        {
            UpdateViewPositions();
            var shiftTop = (int)_viewPositionStart <= (int)_borderTopPositionStart && (int)_viewPositionStart >= (int)_borderTopPositionEnd;
            var shiftBottom = (int)_viewPositionEnd <= (int)_borderBottomPositionStart && (int)_viewPositionEnd >= (int)_borderBottomPositionEnd;
            if (!shiftTop || !shiftBottom)
                ResetValidated(true, UpdateType.Force);
        }

        protected override bool RecursiveValidate
        {
            get { return true; }
        }

        /// <summary>
        /// Entry point for the first fill: view positions must be current before the forced
        /// validation lays out any items.
        /// </summary>
        public void InitList()
        {
            UpdateViewPositions();
            ResetValidated(true, UpdateType.Force);
        }

        /// <summary>
        /// After any change above the view, this returns without laying out the live items in this
        /// call.
        /// </summary>
        protected override void RepositionChildren()
        {
            if (_сollectionContexts == null)
                return;
            var deleted = DeleteItemsAbove();
            var added = AddItemsAbove();
            if (deleted || added)
                return;

            var widgets = GetChildren();
            var first = true;

            var setFirstVisibleItem = true;
            var reachStopItem = false;
            var extraItemCount = ExtraItemsValue;
            var itemPosition = _itemPositionStart;
            var uiListItemCount = 0;
            foreach (var widget in widgets)
            {
                ItemData data;
                // A child with no ItemData aborts the whole pass.
                if (!_instancesMap.TryGetValue(widget.gameObject, out data)) return;
                var index = data.Index;

                // Entries with no context go to the pool, and so do items past the stop item once
                // ExtraItemsValue extras are placed. Example: with ExtraItemsValue 1, one item
                // after the stop item stays and the next one is pooled.
                if (_сollectionContexts[index] == null || (reachStopItem && extraItemCount == 0))
                {
                    MoveToPoolItem(widget.gameObject);
                    continue;
                }
                if (first)
                    _itemIndexStart = index;
                {
                    var itemHeight = widget.height;
                    // itemPosition becomes this item's bottom edge, and the gap is added only
                    // between items. Example: start 0, heights of 100 and a gap of 10 give bottoms
                    // of -100, -210 and -320.
                    itemPosition -= itemHeight + (first ? 0 : Gap.y);
                    SetItemPosition(widget, itemPosition);
                }
                first = false;
                uiListItemCount++;


                // The first item whose bottom is below the view top becomes the top border item.
                // Example: a view top of -150 picks the item with bottom -210, giving End -210 and
                // Start -100.
                if (setFirstVisibleItem && itemPosition < _viewPositionStart)
                {
                    setFirstVisibleItem = false;
                    _borderTopPositionEnd = itemPosition;
                    _borderTopPositionStart = _borderTopPositionEnd + widget.height + Gap.y;
                }
                // This keeps overwriting until the stop item is reached, so the last write comes
                // from the item that crosses the view bottom.
                if (itemPosition - widget.height < _viewPositionEnd && !reachStopItem)
                {
                    _borderBottomPositionEnd = itemPosition;
                    _borderBottomPositionStart = _borderBottomPositionEnd + widget.height + Gap.y;
                }
                if (reachStopItem && extraItemCount > 0)
                {
                    extraItemCount--;
                }
                // The first item whose bottom lies below the view bottom ends the visible part;
                // only extras follow it.
                if (!reachStopItem && itemPosition < _viewPositionEnd)
                {
                    reachStopItem = true;
                }
            }
            // uiListItemCount counts only laid-out items, so _itemIndexEnd is exclusive.
            _itemIndexEnd = _itemIndexStart + uiListItemCount;
            _itemPositionEnd = itemPosition;

            // Sizing and spring-back run only when nothing was added below.
            if (AddItemsBelow()) return;
            CalculateContainerItemsSize();
        }

        /// <summary>
        /// position is the bottom edge; the pivot offset turns it into the transform y for any
        /// pivot. Example: a Center pivot with height 100 and position -210 gives a localY of -160.
        /// </summary>
        private void SetItemPosition(UIWidget widget, float position)
        {
            var pivotOffset = NGUIMath.GetPivotOffset(widget.pivot);
            var localSize = widget.localSize;

            var localY = localSize.y * pivotOffset.y + position;
            widget.transform.localPosition = new Vector3(widget.transform.localPosition.x, localY);

            // The recorded Position keeps the bottom edge, not the pivot-adjusted y.
            ItemData data;
            if (!_instancesMap.TryGetValue(widget.gameObject, out data)) return;

            data.Height = widget.height;
            data.Position = new Vector3(widget.transform.localPosition.x, position, widget.transform.localPosition.z);
        }

        protected void ProcessCreatedItem(GameObject obj)
        {
            if (ItemPostInit != null)
                ItemPostInit.Invoke(obj);
        }

        /// <summary>
        /// Pools items wholly above the view once there are at least twice ExtraItemsValue of them,
        /// and returns true if any item was pooled. Example: ExtraItemsValue 2 with five such items
        /// gives 5 ≥ 4, so the two nearest stay, three are pooled and _itemIndexStart rises by 3.
        /// </summary>
        private bool DeleteItemsAbove()
        {
            int counter = 0;
            List<ItemData> extraItems;
            CalculateExtraItemsAbove(_itemIndexStart, _itemPositionStart, out extraItems);
            if (extraItems.Count < 2 * ExtraItemsValue) return counter > 0;

            var max = extraItems.Count - 1;
            var size = ExtraItemsValue;
            // The list runs from top to bottom, so walking it backwards keeps the ExtraItemsValue
            // items nearest the view and pools the higher ones. _itemPositionStart moves by each
            // item's height plus Gap.y.
            for (var i = max; i >= 0; i--)
            {
                if (size > 0)
                {
                    size--;
                    continue;
                }
                var widget = extraItems[i].Widget.gameObject;
                MoveToPoolItem(widget);
                _itemIndexStart++;
                _itemPositionStart -= extraItems[i].Height + Gap.y;
                counter++;
            }
            return counter > 0;
        }

        /// <summary>
        /// Nothing can be added above index 0. Otherwise items are bound one at a time above the
        /// first while its top edge is below the view top, and then extras are topped up.
        /// </summary>
        private bool AddItemsAbove()
        {
            if (_itemIndexStart <= 0)
                return false;

            var counter = 0;
            while (_itemPositionStart < _viewPositionStart && ChildrenCount > 0)
            {
                var res = ReuseOrAdd(1, ref _itemIndexStart, true);
                counter++;
                if (!res)
                    break;
            }
            AddExtraItemsAbove(ref counter);
            return counter > 0;
        }

        /// <summary>
        /// Runs only when no item lies wholly above the view. It then adds ExtraItemsValue items
        /// above, capped at _itemIndexStart so indices stay at 0 or above. Example: a start of 1
        /// with ExtraItemsValue 3 adds only index 0. counter still grows by the full
        /// ExtraItemsValue.
        /// </summary>
        private void AddExtraItemsAbove(ref int counter)
        {
            List<ItemData> extraItems;
            CalculateExtraItemsAbove(_itemIndexStart, _itemPositionStart, out extraItems);
            if (extraItems.Count != 0) return;
            var count = ExtraItemsValue;
            if (_itemIndexStart < ExtraItemsValue)
                count = _itemIndexStart;
            ReuseOrAdd(count, ref _itemIndexStart, true);
            counter += ExtraItemsValue;
        }

        /// <summary>
        /// Binds items below while the last item's bottom is at or above the view bottom and
        /// indices remain, then tops up the extras.
        /// </summary>
        private bool AddItemsBelow()
        {
            var counter = 0;
            while (_itemPositionEnd >= _viewPositionEnd && _itemIndexMax >= _itemIndexEnd)
            {
                var added = ReuseOrAdd(1, ref _itemIndexEnd, false);
                counter++;
                if (!added)
                    break;
            }
            AddExtraItemsBelow(ref counter);
            return counter > 0;
        }

        /// <summary>
        /// Walks upward from the last item, counting items wholly below the view bottom, with gaps
        /// not counted. More extras are added only when there are none, capped at _itemIndexMax
        /// minus _itemIndexEnd. Example: a max of 9 and an end of 8 with ExtraItemsValue 3 add one
        /// item, index 8.
        /// </summary>
        private void AddExtraItemsBelow(ref int counter)
        {
            var index = _itemIndexEnd - 1;
            var position = _itemPositionEnd;

            ItemData item;
            var next = _instancesMap.TryGetValue(index, out item);
            var size = 0;
            while (next)
            {
                var currentHeight = item.Height;
                if (position + currentHeight >= _viewPositionEnd)
                    break;
                size++;
                position += currentHeight;
                next = _instancesMap.TryGetValue(--index, out item);
            }
            if (size != 0) return;

            var count = ExtraItemsValue;
            var max = _itemIndexMax - _itemIndexEnd;
            if (max < ExtraItemsValue)
                count = max;
            ReuseOrAdd(count, ref _itemIndexEnd, false);
            counter += count;
        }

        /// <summary>
        /// An unmapped or already pooled instance (Index below 0) is ignored, so it is not added to
        /// the pool again. The ObjectsMap entries stay in place, so the instance keeps its ItemData
        /// for reuse.
        /// </summary>
        private void MoveToPoolItem(GameObject go)
        {
            ItemData data;
            if (!_instancesMap.TryGetValue(go, out data) || data.Index < 0)
            {
                return;
            }
            // Alpha mode keeps the object active and only hides it; otherwise the object is
            // deactivated.
            if (ConsiderWidgetsAlpha)
            {
                var w = go.GetComponent<UIWidget>();
                w.alpha = 0;
            }
            if (!ConsiderWidgetsAlpha)
            {
                go.SetActive(false);
            }
            go.name = "pool";
            // An index of -1 marks the item as pooled. SortWidgets places such items after the
            // live ones.
            data.Index = -1;
            data.Position = Vector3.zero;
            _pool.Add(go);
        }

        /// <summary>
        /// Binds up to count items next to index, upward when top is set and downward otherwise,
        /// first from the pool and then by instantiating Template. index ends at the new first item
        /// (top) or one past the new last item (bottom). The matching edge position moves by each
        /// height plus gap. A null context stops early and returns false.
        /// </summary>
        private bool ReuseOrAdd(int count, ref int index, bool top)
        {
            var success = true;
            float height = 0;
            var currIndex = index;
            while (count > 0 && _pool.Count > 0)
            {
                // Example: top with index 5 binds 4 and leaves index at 4; bottom with index 8
                // binds 8 and leaves index at 9.
                var i = top ? --currIndex : currIndex++;
                var data = _сollectionContexts[i];
                if (data == null)
                {
                    // Zeroing count also skips the instantiation loop below.
                    count = 0;
                    success = false;
                    break;
                }
                // Taking the last pool entry avoids shifting the list.
                var pos = _pool.Count - 1;
                var go = _pool[pos];
                _pool.RemoveAt(pos);
                if (!ConsiderWidgetsAlpha)
                    go.SetActive(true);
                if (ConsiderWidgetsAlpha)
                {
                    var w = go.GetComponent<UIWidget>();
                    w.alpha = 1;
                }
                index = currIndex;
                height += SetItemContext(go, i).Height + Gap.y;
                count--;
            }

            while (count > 0)
            {
                var i = top ? --currIndex : currIndex++;
                var data = _сollectionContexts[i];
                if (data == null)
                {
                    success = false;
                    break;
                }
                index = currIndex;
                height += AddItem(i).Height + Gap.y;
                count--;
            }

            if (top)
                _itemPositionStart += height;
            else
                _itemPositionEnd -= height;
            return success;
        }

        /// <summary>
        /// Binds an instance to the context at index, creating its ItemData on first use, renames
        /// the instance to the index and registers it under both keys. A missing context throws.
        /// </summary>
        private ItemData SetItemContext(GameObject go, int index)
        {
            var context = _сollectionContexts[index];
            if (context == null)
                throw new InvalidOperationException("There are no context data to item index = " + index);

            ItemData data;
            if (!_instancesMap.TryGetValue(go, out data))
            {
                data = new ItemData
                    {
                        Widget = go.GetComponent<UIWidget>(),
                        Idc = go.GetComponent<ItemDataContext>()
                    };
            }
            data.Index = index;
            go.name = index.ToString(CultureInfo.InvariantCulture);
            data.Idc.SetContext(context);
            data.Height = data.Widget.height;

            _instancesMap[go] = data;
            _instancesMap[index] = data;
            return data;
        }

        /// <summary>
        /// Orders children by collection index. Pooled ones (-1) sort last as int.MaxValue, and
        /// unmapped ones count as 0.
        /// </summary>
        protected override int SortWidgets(UIWidget w1, UIWidget w2)
        {
            var index1 = 0;
            var index2 = 0;
            ItemData data;
            if (_instancesMap.TryGetValue(w1.gameObject, out data))
                index1 = data.Index;
            if (_instancesMap.TryGetValue(w2.gameObject, out data))
                index2 = data.Index;
            if (index1 < 0) index1 = int.MaxValue;
            if (index2 < 0) index2 = int.MaxValue;
            return index1.CompareTo(index2);
        }

        /// <summary>
        /// Clones Template as a child. The init callback fetches or adds the ItemDataContext before
        /// ItemPostInit fires and the item is bound.
        /// </summary>
        private ItemData AddItem(int index)
        {
            ItemDataContext item = null;
            gameObject.AddChildWithInit(Template, go =>
                {
                    item = go.GetOrAddComponent<ItemDataContext>();
                });
            ProcessCreatedItem(item.gameObject);
            return SetItemContext(item.gameObject, index);
        }

        /// <summary>
        /// Halts a running spring so a new tween does not run against it.
        /// </summary>
        private void CameraMoveStop()
        {
            if (_tween == null)
                return;
            _tween.Stop();
            _tween = null;
        }

        /// <summary>
        /// Converts the camera's world position into this layout's space and centres CameraRect's
        /// height on it. Example: a camera y of -300 with height 400 gives a view top of -100 and a
        /// bottom of -500. The drag container is pinned to the view top.
        /// </summary>
        private void UpdateViewPositions()
        {
            var t = transform;
            var m = t.worldToLocalMatrix;
            _cameraPosInLocal = m.MultiplyPoint3x4(Camera.transform.position);
            var cameraPositionTop = _cameraPosInLocal.y + CameraRect.height / 2;
            var cameraPositionBottom = cameraPositionTop - CameraRect.height;
            if (CameraDragContainer != null)
            {
                CameraDragContainer.transform.localPosition = new Vector3(CameraDragContainer.transform.localPosition.x, cameraPositionTop, 0);
            }
            _viewPositionStart = cameraPositionTop;
            _viewPositionEnd = cameraPositionBottom;
        }

        /// <summary>
        /// Collects mapped items from index downward whose bottom edge stays strictly above the
        /// view top, meaning items wholly above the view; gaps are not counted in the walk.
        /// </summary>
        private void CalculateExtraItemsAbove(int index, float positionStart, out List<ItemData> list)
        {
            list = new List<ItemData>();
            ItemData item;
            var next = _instancesMap.TryGetValue(index, out item);
            while (next)
            {
                var itemHeight = item.Height;
                var positionEnd = positionStart - itemHeight;
                if (positionEnd <= _viewPositionStart) break;
                list.Add(item);
                positionStart -= itemHeight;
                next = _instancesMap.TryGetValue(++index, out item);
            }
        }

        /// <summary>
        /// The inverse of the view calculation: returns the camera position in its parent's space
        /// whose view top lands on itemPosition, with x and z set to 0.
        /// </summary>
        private Vector3 CalculateCameraLocalPosition(float itemPosition)
        {
            var localToWorldMatrix = transform.localToWorldMatrix;
            var worldCoordinates = localToWorldMatrix.MultiplyPoint3x4(new Vector3(0, itemPosition, 0));
            var param = Camera.transform.parent.worldToLocalMatrix;
            var localPoint = param.MultiplyPoint3x4(worldCoordinates);
            var cameraLocalPosition = localPoint.y - CameraRect.height / 2;
            return new Vector3(0, cameraLocalPosition, 0);
        }

        /// <summary>
        /// Sizes the layout widget to the laid-out span and tweens the camera back when it is
        /// dragged past either end. A short list near the start fills the view height instead.
        /// </summary>
        private void CalculateContainerItemsSize()
        {
            var layoutSize = Math.Abs(_itemPositionEnd - _itemPositionStart);
            // Content shorter than the view while within ExtraItemsValue of the start: the layout
            // spans exactly the view, and the bottom border collapses to the view bottom.
            if (layoutSize < CameraRect.height && _itemIndexStart - ExtraItemsValue <= 0)
            {
                LayoutWidget.height = (int)CameraRect.height;
                _borderBottomPositionEnd = _viewPositionEnd;
                _borderBottomPositionStart = _borderBottomPositionEnd;
                // If the first item drifted above y 0, the list is rebuilt from index 0 at y 0
                // through another RepositionChildren call.
                if (_itemPositionStart > 0)
                {
                    _itemIndexStart = 0;
                    _itemPositionStart = 0;
                    RepositionChildren();
                    return;
                }
                // When the view leaves the layout, the camera springs back so its view top aligns
                // with y 0.
                if (_viewPositionStart > LayoutWidget.transform.localPosition.y || _viewPositionEnd < -LayoutWidget.height)
                {
                    CameraMoveStop();
                    _tween = TweenPosition.Begin(Camera.gameObject, SpringTime, CalculateCameraLocalPosition(0));
                }
                return;
            }

            // In effect this applies whenever content ends below 0: the widget hangs from y 0 with
            // a Top pivot and reaches down to the content bottom.
            if (_itemPositionStart > 0 && _itemPositionEnd < 0 || _itemPositionStart <= 0 && _itemPositionEnd < 0)
            {
                LayoutWidget.pivot = UIWidget.Pivot.Top;
                ResetLayoutPosition();
                LayoutWidget.height = (int)Math.Abs(_itemPositionEnd);
            }
            // Content lies entirely above 0: a Bottom pivot at 0, with a height reaching the first
            // item's top.
            if (_itemPositionStart > 0 && _itemPositionEnd > 0)
            {
                LayoutWidget.pivot = UIWidget.Pivot.Bottom;
                ResetLayoutPosition();
                LayoutWidget.height = (int)_itemPositionStart;
            }

            ItemData item;
            // Overscroll at the top: the view top is above item 0's top edge, so the camera
            // springs back to align the two.
            if (_itemIndexStart == 0 && _instancesMap.TryGetValue(0, out item))
            {
                var topBorder = item.Position.y + item.Height;
                if (_viewPositionStart > topBorder)
                {
                    CameraMoveStop();
                    _tween = TweenPosition.Begin(Camera.gameObject, SpringTime, CalculateCameraLocalPosition(topBorder));
                }
            }

            // Overscroll at the bottom: the last collection item is laid out and the view bottom
            // is below its bottom edge. The target puts the view top one view height above that
            // edge, which aligns the view bottom with it. A bottom edge of exactly 0 is skipped.
            if (_itemIndexEnd - 1 == _itemIndexMax && _instancesMap.TryGetValue(_itemIndexMax, out item) &&
                _viewPositionEnd < item.Position.y && Math.Abs(item.Position.y) > 0)
            {
                CameraMoveStop();
                var cameraPosition = CalculateCameraLocalPosition(item.Position.y + CameraRect.height);
                _tween = TweenPosition.Begin(Camera.gameObject, SpringTime, cameraPosition);
            }
        }

        private void ResetLayoutPosition()
        {
            var pos = LayoutWidget.transform.localPosition;
            LayoutWidget.transform.localPosition = new Vector3(pos.x, 0, pos.z);
        }

        /// <summary>
        /// Clamps the selection into 0.._itemIndexMax, so an empty collection yields -1, and floors
        /// the start index at 0. Laid-out items are pooled by Reset before the start index is set,
        /// so the next layout begins at the selection.
        /// </summary>
        private void CalculateStartIndex()
        {
            if (_itemIndexSelected < 0)
                _itemIndexSelected = 0;
            if (_itemIndexSelected > _itemIndexMax)
                _itemIndexSelected = _itemIndexMax;
            _itemIndexScrollTo = _itemIndexSelected;
            var indexStart = _itemIndexScrollTo;
            if (indexStart < 0)
                indexStart = 0;
            if (_itemIndexStart >= 0 && _itemIndexEnd > 0 && ChildrenCount > 0)
            {
                Reset();
            }
            _itemIndexStart = indexStart;
        }
    }
}
