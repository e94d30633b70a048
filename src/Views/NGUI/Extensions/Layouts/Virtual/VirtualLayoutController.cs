/*
 * Lets a scroll view show a long data list while only the visible rows, plus a few extras, exist
 * as widgets. The component is the control provider for a layout engine. The engine asks it to
 * add, remove, size and place controls, and it answers with pooled or newly made copies of
 * Template, each bound to data through DataProvider. UpdateLayout sets the item count and starts
 * the layout at an index. After that, each nonzero scroll view move goes through
 * Layout.OnContentMoved, and the returned offset shifts this transform. The container height
 * follows Layout.Height, and each live widget's LayoutItemCache reports its size changes back to
 * the layout. UpdateLayout does nothing until Awake has found the scroll view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Extensions.Bindings.Collections;
using Assets.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines;
using Assets.Views.NGUI.Extensions.UI;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts.Virtual
{
    [AddComponentMenu("Braredex/UI/Layouts/Virtual Layout Controller")]
    public class VirtualLayoutController : 
        MonoBehaviour, IControlProvider<UIWidget>
    {
        public enum ControlsHorizontalAnchors {
            FitToParent
        }

        public enum ControlsLayoutPivot {
            Top, Bottom
        }

        public enum ControlsLayoutType {
            Vertical
        }

        [HideInInspector]
        public event Action<int> OnLastIndexReached;

        public event Action OnFirstIndexChanged;

        public event Action<Vector3> OnMoved;

        /// <summary>
        /// Number of extra items the layout may keep beyond the visible ones; GetAmountOfExtraItems
        /// clamps a negative value to 0.
        /// </summary>
        public int AmountOfExtraItems = 2;

        /// <summary>
        /// Read only by ProcessPivotPosition, and only when LayoutPivot is Bottom.
        /// </summary>
        public bool SwitchPivotIfContentNotFit;

        public bool AlwaysFitContainerToPanel;

        /// <summary>
        /// When true, UpdateLayout restarts at the index saved by RememberPosition instead of the
        /// requested one.
        /// </summary>
        public bool RememberScrollPosition;

        public ScrollView ScrollView;

        public ControlsLayoutType LayoutType;

        public ControlsFillType LayoutDirection;

        public ControlsLayoutPivot LayoutPivot;

        public ControlsHorizontalAnchors HorizontalAnchors;

        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

        public GameObject Template;

        public Vector2 Gap;

        /// <summary>
        /// Deactivated widgets waiting for reuse; GetFreeGameObject takes the last one added.
        /// </summary>
        private readonly List<UIWidget> _controlsPool = 
            new List<UIWidget>();

        /// <summary>
        /// Every widget created from Template gets an entry here. The entry stays while the widget
        /// sits in the pool, with its size subscription disabled, and is removed only by PurgePool.
        /// </summary>
        private readonly Dictionary<UIWidget, LayoutItemCache> _widgetSubscribers = 
            new Dictionary<UIWidget, LayoutItemCache>();

        private ScrollView _scrollView;
        private UIWidget _container;
        /// <summary>
        /// Set by UpdateLayout and cleared by the first nonzero scroll move, so
        /// ProcessPivotPosition reacts to size changes from a relayout but not from scrolling.
        /// </summary>
        private bool _acceptContainerSizeChanges;
        /// <summary>
        /// Item count from the last UpdateLayout; AddControl rejects any index outside 0 to _count
        /// - 1.
        /// </summary>
        private int _count;

        private LayoutBase<UIWidget> _layout;
        /// <summary>
        /// Data index saved by RememberPosition; null means nothing is saved.
        /// </summary>
        private int? _lastScrollPosition;

        public Func<int, IContext> DataProvider { get; set; }

        private Vector3 ScrollPosition
        {
            get { return (transform.localPosition); }
            set { transform.localPosition = value; }
        }

        public LayoutBase<UIWidget> Layout
        {
            // Created on first access; stays null if LayoutType has no engine, and only Vertical
            // has one.
            get { return _layout ?? (_layout = InitLayout()); }
        }

        public Vector2 ContainerTotalOffset { get; private set; }

        public float ContainerHeight
        {
            get { return null == _container ? 0 : _container.height; }
        }

        #region Methods

        /// <summary>
        /// Returns null for an out-of-range index. Otherwise it reuses or creates a widget, names
        /// it after the index and binds that index's data.
        /// </summary>
        UIWidget IControlProvider<UIWidget>.AddControl(int index)
        {
            if (index < 0 || index >= _count)
            {
                return null;
            }

            var free = GetFreeGameObject();
            free.transform.localScale = Vector3.one;
            free.gameObject.name = index.ToString(CultureInfo.InvariantCulture);

            SetItemContext(free, index);

            return free;
        }

        void IControlProvider<UIWidget>.RemoveControl(UIWidget control)
        {
            FreeGameObject(control);
        }

        bool IControlProvider<UIWidget>.IsControlVisible(UIWidget control)
        {
            return _scrollView.panel.IsVisible(control);
        }

        #region Converters

        /// <summary>
        /// Gap is added on both axes, so a 200x40 widget with Gap (0,4) takes up 200x44 in the
        /// layout.
        /// </summary>
        Vector2 IControlProvider<UIWidget>.GetControlSize(UIWidget item)
        {
            var size = item.localSize;
            return new Vector2(
                size.x + Gap.x,
                item.localSize.y + Gap.y
                );
        }

        /// <summary>
        /// The layout works in pivot-independent coordinates: subtracting size times pivotOffset
        /// gives the widget's lower-left corner. For example, height 40, pivotOffset.y 1 and
        /// localPosition.y 100 give y 60.
        /// </summary>
        Vector3 IControlProvider<UIWidget>.GetControlPosition(UIWidget item)
        {
            var pivotOffset = item.pivotOffset;

            var localPos = item.transform.localPosition;

            return new Vector3(
                localPos.x - item.localSize.x * pivotOffset.x,
                localPos.y - item.localSize.y * pivotOffset.y,
                localPos.z
            );
        }

        /// <summary>
        /// Inverse of GetControlPosition, so a position read and then written back leaves the
        /// widget where it was.
        /// </summary>
        void IControlProvider<UIWidget>.SetControlPosition(UIWidget item, Vector3 pos)
        {
            var pivotOffset = item.pivotOffset;

            var newPos = new Vector3(
                pos.x + item.localSize.x * pivotOffset.x,
                pos.y + item.localSize.y * pivotOffset.y,
                pos.z
            );

            item.transform.localPosition = newPos;
        }

        Vector2 IControlProvider<UIWidget>.GetControlPivotOffset(UIWidget item)
        {
            return item.pivotOffset;
        }

        /// <summary>
        /// Writes the clamped value back into the field as well as returning it.
        /// </summary>
        int IControlProvider<UIWidget>.GetAmountOfExtraItems()
        {
            if (AmountOfExtraItems < 0)
                AmountOfExtraItems = 0;

            return AmountOfExtraItems;
        }
        
        #endregion

        /// <summary>
        /// The container must be a UIWidget on this object, and the scroll view is taken from the
        /// field or else from the parent. Missing either throws, and contentPivot then follows
        /// LayoutPivot.
        /// </summary>
        protected virtual void Awake()
        {
            _container = GetComponent<UIWidget>();
            if (_container == null)
            {
                throw new InvalidOperationException("Cannot find UIWidget");
            }

            // With a BottomLeft pivot, the height changes made by UpdateContainerSize keep the
            // container's bottom-left corner in place.
            _container.pivot = UIWidget.Pivot.BottomLeft;

            _scrollView = ScrollView ?? transform.parent.GetComponent<ScrollView>();
            if (_scrollView == null)
            {
                throw new InvalidOperationException("Cannot find ScrollView Component");
            }

            switch (LayoutPivot)
            {
                case ControlsLayoutPivot.Top:
                    _scrollView.contentPivot = UIWidget.Pivot.TopLeft;
                    break;
                case ControlsLayoutPivot.Bottom:
                    _scrollView.contentPivot = UIWidget.Pivot.BottomLeft;
                    break;
                default:
                    return;
            }

            _container.OnSizeChanged += ProcessPivotPosition;
            _scrollView.OnRelativeMove += ScrollViewOnOnRelativeMove;
        }

        /// <summary>
        /// Unsubscribes from both events, then drops pool bookkeeping without destroying the pooled
        /// objects.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (null != _scrollView)
            {
                _scrollView.OnRelativeMove -= ScrollViewOnOnRelativeMove;
            }

            if (null != _container)
            {
                _container.OnSizeChanged -= ProcessPivotPosition;
            }

            PurgePool(false);
            _lastScrollPosition = null;
        }

        /// <summary>
        /// Saves the position so the next UpdateLayout can restore it.
        /// </summary>
        protected void OnDisable()
        {
            RememberPosition();
        }

        public void UpdateLayout(int count, int scrollToIndex)
        {
            if (null == _scrollView)
            {
                return;
            }

            // Must run before _count is replaced, because RememberPosition compares IndexEnd with
            // the old count minus one.
            RememberPosition();
            ContainerTotalOffset = Vector2.zero;

            _count = count;

            // An empty list clears the layout and shrinks the container to the layout's height.
            if (count == 0)
            {
                Layout.Clear();
                UpdateContainerSize();
            }
            else
            {
                if (!RememberScrollPosition)
                    _lastScrollPosition = null;

                _acceptContainerSizeChanges = true;
                // Refreshes the panel so GetViewSize reports its current size before the layout is
                // sized from it.
                _scrollView.panel.Update();
                Layout.DesiredSize = _scrollView.panel.GetViewSize();
                Layout.FillType = LayoutDirection;

                // A saved index overrides scrollToIndex. It stays set only while
                // RememberScrollPosition is true.
                if (_lastScrollPosition.HasValue)
                    scrollToIndex = _lastScrollPosition.Value;

                Layout.StartLayout(scrollToIndex);

                UpdateContainerSize();

                // The scroll view is not reset when the restored index is the last index under the
                // new count. For example, a 10-item list saved at 9 stays pinned to the end if
                // relaid with 10 items, but is reset if relaid with 11.
                if (RememberScrollPosition)
                {
                    if (_lastScrollPosition != _count - 1 || !_lastScrollPosition.HasValue)
                    {
                        _scrollView.ResetPosition();
                    }
                }
                else
                {
                    _scrollView.ResetPosition();
                }
            }
        }

        /// <summary>
        /// For Bottom pivot with switching enabled, and only during a relayout, content no taller
        /// than the panel gets a TopLeft pivot and taller content a BottomLeft one. For example, a
        /// container 300 high in a 500 panel gets TopLeft. A height of 0 changes nothing.
        /// </summary>
        protected virtual void ProcessPivotPosition()
        {
            if (LayoutPivot != ControlsLayoutPivot.Bottom ||
                !SwitchPivotIfContentNotFit ||
                !_acceptContainerSizeChanges)
            {
                return;
            }

            if (_scrollView.panel == null)
            {
                return;
            }

            if (_container.height != 0)
            {
                if (_container.height <= _scrollView.panel.height)
                {   
                    _scrollView.contentPivot = UIWidget.Pivot.TopLeft;
                    _scrollView.ResetPosition();
                }
                else
                {
                    _scrollView.contentPivot = UIWidget.Pivot.BottomLeft;
                    _scrollView.ResetPosition();
                }
            }
        }

        /// <summary>
        /// Returns 0 until the layout has been created.
        /// </summary>
        public int GetFirstIndex()
        {
            return null != _layout ? _layout.IndexStart : 0;
        }

        /// <summary>
        /// Searches only active widgets, so pooled ones are skipped; returns null when no shown
        /// widget has that data index.
        /// </summary>
        public UIWidget LayoutItemByDataIndex(int dataIndex)
        {
            var p = _widgetSubscribers.FirstOrDefault(k => k.Key.gameObject.activeSelf && k.Value.Context.Index == dataIndex);
            return p.Key;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Does nothing without a DataProvider or when it returns null for the index.
        /// </summary>
        private void SetItemContext(UIWidget instance, int index)
        {
            if (instance == null || null == DataProvider)
            {
                return;
            }

            var ctx = DataProvider(index);
            if (ctx == null)
            {
                return;
            }

            LayoutItemCache subscriber;
            // The indexer throws for an unregistered widget; GetFreeGameObject registers each
            // widget it creates.
            subscriber = _widgetSubscribers[instance];

            subscriber.Context.SetContext(ctx, true);
            subscriber.Context.Index = index;
        }

        public bool FitContainerToPanel
        {
            get { return AlwaysFitContainerToPanel; }
        }

        public void SetControlPositionOffset(UIWidget control, Vector3 offset)
        {
            var pos = control.transform.localPosition + offset;
            control.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
        }
        
        /// <summary>
        /// Ignored while this component or its object is inactive, or when the offset is zero.
        /// </summary>
        private void ScrollViewOnOnRelativeMove(Vector3 offset)
        {
            if (!enabled || gameObject == null ||
                !gameObject.activeSelf || !gameObject.activeInHierarchy)
                return;

            if(offset == Vector3.zero)
                return;

            _acceptContainerSizeChanges = false;

            if (null != OnMoved)
            {
                OnMoved(offset);
            }

            // During a constrained drag, or the momentum after one, a move toward an end the
            // layout already shows raises OnLastIndexReached and stops, so the content is not
            // shifted.
            if (_scrollView.IsConstraintDrag || _scrollView.OnMomentumAfterConstraintDrag)
            {
                var fireOnLastReached = GetIsLastIndex(offset);
                if (fireOnLastReached)
                {
                    if (null != OnLastIndexReached)
                    {
                        // Passes IndexEnd even when the end reached is the start.
                        OnLastIndexReached(_layout.IndexEnd);
                    }
                    return;
                }
            }
            // Raised on every move that gets past the end check, whether or not the first index
            // changed.
            if (null != OnFirstIndexChanged)
            {
                OnFirstIndexChanged();
            }

            // The offset the layout returns is added to both ContainerTotalOffset and this
            // transform's local position, and the container is then resized.
            var totalOffset = Layout.OnContentMoved(offset);
            ContainerTotalOffset += totalOffset;
            ScrollPosition += new Vector3(totalOffset.x, totalOffset.y, 0);
            UpdateContainerSize();
        }

        /// <summary>
        /// Keeps the container width and sets its height to Layout.Height cut to an int, so a
        /// height of 1234.7 becomes 1234.
        /// </summary>
        private void UpdateContainerSize()
        {
            //container
            switch (LayoutType)
            {
                case ControlsLayoutType.Vertical:
                    Layout.DesiredSize = _scrollView.panel.GetViewSize();
                    _container.SetDimensions(((int)_container.localSize.x), ((int)Layout.Height));
                    break;
            }
        }

        /// <summary>
        /// With an empty pool, Template is instantiated as a child. The init callback captures its
        /// UIWidget, adds an ItemDataContext if absent, anchors the widget and registers its
        /// LayoutItemCache. Otherwise the last pooled widget is reactivated and its size
        /// subscription turned back on.
        /// </summary>
        private UIWidget GetFreeGameObject()
        {
            UIWidget widget = null;
            if (_controlsPool.Count == 0)
            {
                gameObject.AddChildWithInit(Template, (go) =>
                {
                    widget = go.GetComponent<UIWidget>();

                    var itemContext = go.GetComponent<ItemDataContext>();
                    if (itemContext == null) itemContext = go.AddComponent<ItemDataContext>();

                    if (widget != null)
                    {
                        SetControlAnchors(widget);
                        _widgetSubscribers[widget] = new LayoutItemCache(widget, Layout)
                        {
                            Context = itemContext,
                            Controller = this
                        };
                    }
                }, true);
            }
            else
            {
                var index = _controlsPool.Count - 1;
                widget = _controlsPool[index];
                _controlsPool.RemoveAt(index);

                NGUITools.SetActiveSelf(widget.gameObject, true);

                LayoutItemCache subscriber;
                if (_widgetSubscribers.TryGetValue(widget, out subscriber))
                {
                    subscriber.Enable();
                }
            }
            return widget;
        }

        /// <summary>
        /// Null or already inactive rows are ignored, so a widget cannot enter the pool twice.
        /// </summary>
        private void FreeGameObject(UIWidget row)
        {
            if(row != null && row.gameObject.activeSelf)
            {
                var ctx = row.GetComponent<ItemDataContext>();
                if (ctx != null)
                {
                    ctx.SetContext(null);
                }

                row.name = "unused";
                NGUITools.SetActiveSelf(row.gameObject, false);
                _controlsPool.Add(row);
                
                LayoutItemCache subscriber;
                if (!_widgetSubscribers.TryGetValue(row, out subscriber))
                    return;

                // Stops size events from a pooled widget from reaching the layout.
                subscriber.Disable();
            }
        }

        /// <summary>
        /// Disables and forgets every subscription. Pooled objects are destroyed only when
        /// destroyObjects is true, and active widgets are left as they are.
        /// </summary>
        private void PurgePool(bool destroyObjects)
        {
            foreach (var item in _widgetSubscribers)
            {
                item.Value.Disable();
            }
            _widgetSubscribers.Clear();

            foreach (var w in _controlsPool)
            {
                if (destroyObjects && w.gameObject)
                {
                    Destroy(w.gameObject);
                }
            }

            _controlsPool.Clear();
        }

        private LayoutBase<UIWidget> InitLayout()
        {
            LayoutBase<UIWidget> layout;

            switch (LayoutType)
            {
                case ControlsLayoutType.Vertical:
                    layout = new VerticalVirtualLayout<UIWidget>();
                    break;

                default:
                    return null;
            }

            // The engine calls back into this component through IControlProvider.
            layout.Provider = this;
            return layout;
        }

        /// <summary>
        /// Anchors both sides to the container with zero offsets, so each item is as wide as the
        /// container, and updates them with the chosen AnchorUpdate mode.
        /// </summary>
        private void SetControlAnchors(UIWidget widget)
        {
            widget.updateAnchors = AnchorUpdate;

            widget.leftAnchor.target = transform;
            widget.leftAnchor.rect = _container;

            widget.rightAnchor.target = transform;
            widget.rightAnchor.rect = _container;

            switch (HorizontalAnchors)
            {
                case ControlsHorizontalAnchors.FitToParent:
                    widget.rightAnchor.absolute = 0;
                    widget.leftAnchor.absolute = 0;
                    break;

                default:
                    return;
            }

            widget.UpdateAnchors();
        }

        /// <summary>
        /// Saves 0 at the top and IndexEnd at the bottom; otherwise it saves the midpoint rounded
        /// away from zero, so IndexStart 5 and IndexEnd 12 give 8.5 and then 9.
        /// </summary>
        private void RememberPosition()
        {
            if (!RememberScrollPosition)
                return;

            if (Layout.IndexStart == 0)
            {
                _lastScrollPosition = Layout.IndexStart;

            }
            else if (Layout.IndexEnd == _count - 1)
            {
                _lastScrollPosition = Layout.IndexEnd;
            }
            else
            {
                double v = (Layout.IndexEnd + Layout.IndexStart) / 2d;
                _lastScrollPosition = (int)Math.Round(v, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Returns false before the layout exists. For a move toward the start it checks whether
        /// the last index is shown; otherwise it checks whether the first is.
        /// </summary>
        private bool GetIsLastIndex(Vector3 offset)
        {
            if (_layout == null)
            {
                return false;
            }

            var downOffset = _layout.IsOffsetFromStartToEnd(offset);
            return !downOffset ? _layout.IndexEnd == _count - 1 : _layout.IndexStart == 0;
        }

        #endregion

        /// <summary>
        /// Links one widget to the layout. It keeps the widget's previous size so that each size
        /// change reaches the layout as a delta.
        /// </summary>
        public class LayoutItemCache
        {
            private readonly LayoutBase<UIWidget> _layout;
            private readonly UIWidget _widget;

            public VirtualLayoutController Controller;

            public ItemDataContext Context;

            private Vector2 _prevSize;
            private bool _enabled;

            public LayoutItemCache(UIWidget target, LayoutBase<UIWidget> layout)
            {
                _layout = layout;
                _widget = target;

                _prevSize = target.localSize;

                Enable();
            }

            public Vector3 GetItemSize
            {
                get { return _widget.localSize; }
            }

            /// <summary>
            /// Enable and Disable are guarded by _enabled, so repeated calls never subscribe or
            /// unsubscribe twice.
            /// </summary>
            public void Enable()
            {
                if(_enabled)
                    return;

                _enabled = true;
                _widget.OnSizeChanged += OnSizeChanged;
            }

            public void Disable()
            {
                if (!_enabled || null == _widget)
                    return;
                
                _widget.OnSizeChanged -= OnSizeChanged;
                _enabled = false;
            }

            /// <summary>
            /// A height change from 40 to 60 sends (0,20) to the layout, and the container is then
            /// resized. With a Top pivot, the controller moves down by the y offset the layout
            /// returns; with a Bottom pivot that offset is zeroed, so there is no shift.
            /// </summary>
            private void OnSizeChanged()
            {
                var newsize = _widget.localSize;
                var totalOffset = _layout.OnItemSizeChanged(_widget, newsize - _prevSize);
                _prevSize = newsize;

                if (null == Controller)
                    return;

                Controller.UpdateContainerSize();

                totalOffset.y *= (Controller.LayoutPivot == ControlsLayoutPivot.Bottom) ? 0 : 1;

                switch (Controller.LayoutType)
                {
                    case ControlsLayoutType.Vertical:
                        Controller.transform.localPosition += new Vector3(0, -totalOffset.y, 0);
                        break;
                }
            }
        }
    }
}
