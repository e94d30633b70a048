/*
 * Shows a long scrollable list by keeping only the items near the visible area as live widgets,
 * cloned from Template and reused from a pool. A layout engine calls back through the
 * IControlProvider members to add, remove, measure and place those widgets. UpdateLayout sets the
 * item count, sizes the layout to the panel's view and starts it at an index. Scroll moves then
 * pass through ScrollViewOnOnRelativeMove into the engine, which shifts the content and this
 * object's own position. Each widget is paired with a LayoutItemCache that reports its size
 * changes back to the layout. Awake must succeed first, since it finds the container and scroll
 * view and subscribes to their events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Assets.Views.Base.Common.Binding.Collections;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Initialization;
using Assets.Views.Base.Common.Layouts.Virtual.LayoutEngines;
using Assets.Views.Base.Common.UI;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using ItemDataContext = Assets.Views.NGUI.Extensions.Bindings.Collections.ItemDataContext;

namespace Assets.Views.Base.Common.Layouts.Virtual
{
    [AddComponentMenu("Braredex/UI/Layouts/Virtual Layout Controller")]
	public class VirtualLayoutController : MonoBehaviour, IControlProvider<UIWidget>
	{
		#region Nested
		/// <summary>
		/// Per-widget record stored in _widgetSubscribers. It holds the item's data context and,
		/// while enabled, turns the widget's size changes into layout reflows and container
		/// resizes.
		/// </summary>
		public class LayoutItemCache
		{
			private readonly LayoutBase<UIWidget> _layout;
			private readonly UIWidget _widget;

		    public VirtualLayoutController Controller;

			public ItemDataContext Context;
			/// <summary>
			/// The last size seen, so OnSizeChanged can pass the layout a difference rather than an
			/// absolute size.
			/// </summary>
			private Vector2 _prevSize;
			/// <summary>
			/// Guards against subscribing twice, so repeated Enable or Disable calls do nothing.
			/// </summary>
			private bool _enabled;

            public LayoutItemCache(UIWidget target, LayoutBase<UIWidget> layout)
			{
				_layout = layout;
				_widget = target;
				// Seeded with the current size so that the first change reports only the growth
				// since creation.
				_prevSize = target.localSize;

				Enable();
			}

			public Vector3 GetItemSize
			{
				get
				{
					return _widget.localSize;
				}
			}

			public void Enable()
			{
				if (_enabled)
					return;

				_enabled = true;
				_widget.OnSizeChanged += OnSizeChanged;
			}

			public void Disable()
			{
				// A destroyed widget has nothing to unsubscribe from, so the method returns and
				// _enabled is left as it was.
				if (_enabled == false || _widget == null)
					return;

				_widget.OnSizeChanged -= OnSizeChanged;
				_enabled = false;
			}

			private void OnSizeChanged()
			{
				Vector2 size = _widget.localSize;
				// The difference, for example (0, 20) when a widget grows from 40 to 60 high, goes
				// to the layout, which returns the delta it applied to the content.
				var delta = _layout.OnItemSizeChanged(_widget, size - _prevSize);
				_prevSize = size;

			    if (Controller == null)
			        return;

			    Controller.UpdateContainerSize();

                // With a Bottom pivot the vertical correction is zeroed; with Top the controller
                // is moved by the negative of the layout's y delta.
                delta.y *= Controller.LayoutPivot == ControlsLayoutPivot.Bottom ? 0 : 1;

			    switch (Controller.LayoutType)
			    {
			        case ControlsLayoutType.Vertical:
			            Controller.transform.localPosition += new Vector3(0, -delta.y, 0);
			            break;
			    }
			}
		}

	    public enum ControlsLayoutType
	    {
	        Vertical
	    }

	    public enum ControlsLayoutPivot
	    {
	        Top, Bottom
	    }

		public enum ControlsHorizontalAnchors
		{
			FitToParent
		}
		#endregion Nested

        /// <summary>
        /// Raised with the layout's end index when a constrained drag reaches the first or the last
        /// item; that move is then not applied.
        /// </summary>
        [HideInInspector]
        public event Action<int> OnLastIndexReached;
		/// <summary>
		/// Raised on every non-zero, non-blocked scroll move, before the layout shifts its content.
		/// </summary>
		public event Action OnFirstIndexChanged;
		/// <summary>
		/// Receives the raw offset of each non-zero move while the object is active.
		/// </summary>
		public event Action<Vector3> OnMoved;

	    /// <summary>
	    /// Read by ProcessPivotPosition, and only acted on with a Bottom pivot.
	    /// </summary>
	    public bool SwitchPivotIfContentNotFit;

		/// <summary>
		/// Exposed read-only through FitContainerToPanel.
		/// </summary>
		public bool AlwaysFitContainerToPanel;

		/// <summary>
		/// When set, a data index is stored on disable and before each UpdateLayout, and the next
		/// layout starts from it instead of the requested index.
		/// </summary>
		public bool RememberScrollPosition;

	    /// <summary>
	    /// Optional; Awake falls back to the ScrollView on the parent transform.
	    /// </summary>
	    public ScrollView ScrollView;

	    public ControlsLayoutType LayoutType;
	    public ControlsFillType LayoutDirection;

	    public ControlsLayoutPivot LayoutPivot;

		public ControlsHorizontalAnchors HorizontalAnchors;

		public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

		public GameObject Template;

        /// <summary>
        /// Clamped to zero when the layout engine reads it.
        /// </summary>
        public int AmountOfExtraItems = 2;

		public Vector2 Gap;

		/// <summary>
		/// Inactive widgets waiting for reuse, taken from the end of the list.
		/// </summary>
		private readonly List<UIWidget> _controlsPool = new List<UIWidget>();
		/// <summary>
		/// Every widget instantiated from Template, mapped to its cache, whether it is active or
		/// pooled.
		/// </summary>
		private readonly Dictionary<UIWidget, LayoutItemCache> _widgetSubscribers = new Dictionary<UIWidget, LayoutItemCache>();

		private ScrollView _scrollView;
		private UIWidget _container;

		/// <summary>
		/// Set by UpdateLayout and cleared by the first real scroll move, so pivot switching only
		/// follows a fresh layout.
		/// </summary>
		private bool _acceptContainerSizeChanges;

		private int _count;
	    private Func<int, IContext> _dataProvider;
		private LayoutBase<UIWidget> _layout;

        /// <summary>
        /// Holds a data index, not a pixel offset.
        /// </summary>
        private int? _lastScrollPosition;

	    UIWidget IControlProvider<UIWidget>.AddControl(int index)
	    {
            // An out-of-range index yields null instead of a control.
            if (index < 0 || index >= _count)
                return null;

            var instance = GetFreeGameObject();
            instance.transform.localScale = Vector3.one;
            // Named with its data index for inspection in the hierarchy; FreeGameObject renames it
            // when pooled.
            instance.gameObject.name = index.ToString(CultureInfo.InvariantCulture);
            this.SetItemContext(instance, index);

            return instance;
        }

        void IControlProvider<UIWidget>.RemoveControl(UIWidget control)
	    {
			FreeGameObject(control);
		}

        /// <summary>
        /// Visibility is decided by the scroll view panel's clipping.
        /// </summary>
        bool IControlProvider<UIWidget>.IsControlVisible(UIWidget control)
	    {
	        return _scrollView.panel.IsVisible(control);
	    }

        /// <summary>
        /// Gap is folded into each item's footprint; for example, a 100x40 widget with a Gap of (0,
        /// 4) measures 100x44.
        /// </summary>
        Vector2 IControlProvider<UIWidget>.GetControlSize(UIWidget item)
	    {
        	return new Vector2(item.localSize.x + Gap.x, item.localSize.y + Gap.y);
	    }

        /// <summary>
        /// Converts the pivot-based transform position to the widget's corner by subtracting size
        /// times pivotOffset. For example, a 100x40 widget with pivot offset (0.5, 0.5) at (50, 20)
        /// gives (0, 0).
        /// </summary>
        Vector3 IControlProvider<UIWidget>.GetControlPosition( UIWidget item )
	    {
			Vector2 pivotOffset = item.pivotOffset;
			Vector3 localPosition = item.transform.localPosition;

			return new Vector3(
				localPosition.x - item.localSize.x * pivotOffset.x,
				localPosition.y - item.localSize.y * pivotOffset.y,
				localPosition.z);
		}

        /// <summary>
        /// The inverse of GetControlPosition: adds size times pivotOffset back before writing the
        /// transform.
        /// </summary>
        void IControlProvider<UIWidget>.SetControlPosition( UIWidget item, Vector3 pos )
	    {
			Vector2 pivotOffset = item.pivotOffset;

			Vector3 newPosition = new Vector3(
				pos.x + item.localSize.x * pivotOffset.x,
				pos.y + item.localSize.y * pivotOffset.y,
				pos.z);

			item.transform.localPosition = newPosition;
		}

        Vector2 IControlProvider<UIWidget>.GetControlPivotOffset( UIWidget item )
	    {
            return item.pivotOffset;
        }

        /// <summary>
        /// A negative inspector value is written back as zero so that later reads agree.
        /// </summary>
        int IControlProvider<UIWidget>.GetAmountOfExtraItems()
	    {
	        if (AmountOfExtraItems < 0)
	            AmountOfExtraItems = 0;

	        return AmountOfExtraItems;
	    }

	    #region Properties

        public Func<int, IContext> DataProvider { get { return _dataProvider; } set { _dataProvider = value; } }

        /// <summary>
        /// The controller's own local position, shifted by the deltas the layout returns while
        /// scrolling.
        /// </summary>
        private Vector3 ScrollPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }

		public LayoutBase<UIWidget> Layout
		{
			get
			{
				// Created on first use; it stays null when LayoutType has no engine.
				return _layout ?? (_layout = this.InitLayout());
			}
		}

		/// <summary>
		/// The sum of the layout deltas since the last UpdateLayout reset it.
		/// </summary>
		public Vector2 ContainerTotalOffset { get; private set; }

		public float ContainerHeight
		{
			get
			{
				return _container == null ? 0 : _container.height;
			}
		}
		#endregion Properties

		#region Unity Methods
		/// <summary>
		/// Throws if this object has no UIWidget or no ScrollView can be found. It subscribes to
		/// events only for a recognised pivot.
		/// </summary>
		protected virtual void Awake()
		{
			this._container = this.GetComponent<UIWidget>();

			if (_container == null)
			{
				throw new InvalidOperationException("Cannot find UIWidget");
			}

		    // Keeps the container's bottom-left corner as its reference when UpdateContainerSize
		    // changes its height.
		    _container.pivot = UIWidget.Pivot.BottomLeft;


		    // An inspector reference wins; otherwise the component on the parent transform is
		    // used.
		    _scrollView = ScrollView ?? transform.parent .GetComponent<ScrollView>();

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

                // An unrecognised pivot returns before the size-change and scroll-move handlers
                // are attached.
                default:
                    return;
		    }

            _container.OnSizeChanged += ProcessPivotPosition;
			_scrollView.OnRelativeMove += ScrollViewOnOnRelativeMove;
		}

		protected virtual void OnDestroy()
		{
		    if (_scrollView != null)
		    {
		        _scrollView.OnRelativeMove -= ScrollViewOnOnRelativeMove;
		    }

            if (_container != null)
            {
                _container.OnSizeChanged -= ProcessPivotPosition;
            }

			// Disables every cache and drops the pool references without destroying the widgets.
			this.PurgePool(false);
		    _lastScrollPosition = null;
		}

        protected void OnDisable()
		{
		    // Captures the index so that a later UpdateLayout can return to it.
		    RememberPosition();
		}
		#endregion Unity Methods

		/// <summary>
		/// Lays the list out again for a new item count. It returns at once if Awake never found a
		/// scroll view. The order matters: the position is remembered before the count changes, and
		/// the container is resized after the layout starts.
		/// </summary>
		public void UpdateLayout(int count, int scrollToIndex)
		{
		    if (_scrollView == null)
                return;

			// Runs before _count is overwritten, so its last-item test uses the old count.
			RememberPosition();

			ContainerTotalOffset = Vector2.zero;
			_count = count;

            // An empty list clears the layout and shrinks the container, and keeps any remembered
            // index.
            if (count == 0)
            {
                Layout.Clear();
                UpdateContainerSize();
                return;
            }

			if (!RememberScrollPosition)
				_lastScrollPosition = null;

			_acceptContainerSizeChanges = true;
			// Refreshes the panel before its view size is read for the layout.
			_scrollView.panel.Update();

			Layout.DesiredSize = _scrollView.panel.GetViewSize();
			Layout.FillType = LayoutDirection;

            // A remembered index overrides the caller's scrollToIndex.
            if (_lastScrollPosition.HasValue)
                scrollToIndex = _lastScrollPosition.Value;

			Layout.StartLayout(scrollToIndex);

			UpdateContainerSize();

		    // A remembered last item skips the reset, so a list left at its end stays there. For
		    // example, with 10 items a remembered 9 keeps the position, while 4 resets it.
		    if (RememberScrollPosition)
		    {
		        if (_lastScrollPosition != _count - 1 || _lastScrollPosition == null)
		            _scrollView.ResetPosition();
		    }
		    else
		    {
                _scrollView.ResetPosition();
            }
		}

        /// <summary>
        /// After a layout, with a Bottom pivot and switching enabled, content no taller than the
        /// panel is aligned to the top and taller content to the bottom. For example, a container
        /// 300 high in a panel 500 high gets TopLeft. A zero height changes nothing.
        /// </summary>
        protected virtual void ProcessPivotPosition()
        {
            if (LayoutPivot != ControlsLayoutPivot.Bottom)
                return;

            if (!SwitchPivotIfContentNotFit)
                return;

            if (!_acceptContainerSizeChanges)
                return;

            if (_scrollView.panel == null)
                return;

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
        /// Returns 0 before any layout exists.
        /// </summary>
        public int GetFirstIndex()
		{
			return _layout == null ? 0 : _layout.IndexStart;
		}

		/// <summary>
		/// A linear search over active widgets. When none matches, the default pair's key is null.
		/// </summary>
		public UIWidget LayoutItemByDataIndex( int dataIndex )
		{
			var pair = _widgetSubscribers.FirstOrDefault(k => k.Key.gameObject.activeSelf && k.Value.Context.Index == dataIndex);
			return pair.Key;
		}

        private void SetItemContext(UIWidget instance, int index)
        {
            if (instance == null || _dataProvider == null)
                return;

            var ctx = _dataProvider(index);
            if (ctx == null)
                return;

            // Relies on every widget from GetFreeGameObject having an entry in _widgetSubscribers.
            var subscribers = _widgetSubscribers[instance];

            subscribers.Context.SetContext(ctx, true);
            subscribers.Context.SetIndex(index);
        }

        public bool FitContainerToPanel
	    {
			get { return AlwaysFitContainerToPanel; }
		}

        /// <summary>
        /// Moves a control by an offset relative to its current local position.
        /// </summary>
        public void SetControlPositionOffset(UIWidget control, Vector3 offset)
		{
			var pos = control.transform.localPosition + offset;
			control.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
		}

        /// <summary>
        /// Ignores zero moves and moves made while inactive. Otherwise it notifies listeners, stops
        /// at the list ends during constrained drags, and feeds the offset to the layout.
        /// </summary>
        private void ScrollViewOnOnRelativeMove(Vector3 offset)
		{
		    if (!this.enabled || !this.gameObject || !this.gameObject.activeSelf || !this.gameObject.activeInHierarchy)
		        return;

            if (offset == Vector3.zero)
                return;

            // Any real scroll move turns pivot switching off until the next UpdateLayout.
            _acceptContainerSizeChanges = false;

			if (OnMoved != null)
				OnMoved(offset);

			// During a constrained drag or its momentum, a move into the end already shown is
			// reported and not applied to the layout.
			if (_scrollView.IsConstraintDrag || _scrollView.OnMomentumAfterConstraintDrag)
			{
				if (this.GetIsLastIndex(offset))
				{
					if (OnLastIndexReached != null)
						OnLastIndexReached(_layout.IndexEnd);

					return;
				}
			}

			if (OnFirstIndexChanged != null)
				OnFirstIndexChanged();

			// The layout consumes the offset and returns the delta that is then applied to this
			// object's position.
			var delta = Layout.OnContentMoved( offset );
			ContainerTotalOffset += delta;

			ScrollPosition += new Vector3(delta.x, delta.y, 0);

			this.UpdateContainerSize();
		}

        /// <summary>
        /// Refreshes the layout's desired size, then sets the container height to the layout's
        /// Height truncated to an integer (for example 412.7 becomes 412) and keeps its width.
        /// </summary>
        private void UpdateContainerSize()
		{
		    switch (LayoutType)
		    {
		        case ControlsLayoutType.Vertical:
					Layout.DesiredSize = _scrollView.panel.GetViewSize();
					_container.SetDimensions((int)_container.localSize.x, (int)Layout.Height);
					break;
		    }
		}

        /// <summary>
        /// Reuses the most recently pooled widget, or instantiates Template when the pool is empty.
        /// A template without a UIWidget yields null and gets no cache.
        /// </summary>
        private UIWidget GetFreeGameObject()
        {
            UIWidget item = null;

            if (_controlsPool.Count == 0)
            {
                gameObject.AddChildWithInit(Template,  
                        (go) => 
                        { 
                            item = go.GetComponent<UIWidget>();
                            var ctx = go.GetComponent<ItemDataContext>();
                            // Adds an ItemDataContext when the template lacks one, so every cached
                            // widget has a context.
                            if (ctx == null) ctx = go.AddComponent<ItemDataContext>();

                            if (item != null)
                            {
                                this.SetControlAnchors(item);
                                _widgetSubscribers[item] = new LayoutItemCache(item, Layout)
                                    {
                                        Context = ctx,
                                        Controller = this
                                    };
                            }
                        }, true);

            }
            else
            {
                var lastIndex = _controlsPool.Count - 1;

				item = _controlsPool[lastIndex];
				_controlsPool.RemoveAt(lastIndex);

				// Reactivates the widget and re-attaches its size listener.
				NGUITools.SetActiveSelf(item.gameObject, true);
                LayoutItemCache cache;
                if (_widgetSubscribers.TryGetValue(item, out cache))
                {
                    cache.Enable();
                }
            }

            return item;
        }

        /// <summary>
        /// Only active widgets are pooled, so freeing the same widget twice does not add it to the
        /// pool twice.
        /// </summary>
        private void FreeGameObject(UIWidget row)
	    {
	        if (row != null && row.gameObject.activeSelf)
	        {
	            var ctx = row.GetComponent<NguiItemDataContext>();
	            if (ctx != null)
	            {
	                ctx.SetContext(null);
	            }

	            // Renamed so that pooled widgets stand apart from live ones named by index.
	            row.name = "unused";
	            NGUITools.SetActiveSelf(row.gameObject, false);

	            _controlsPool.Add(row);

	            LayoutItemCache subscribers;
	            if (!_widgetSubscribers.TryGetValue(row, out subscribers))
	                return;

	            subscribers.Disable();
	        }
	    }

        /// <summary>
        /// Unsubscribes and forgets every cache and empties the pool. It destroys the pooled
        /// objects only when asked.
        /// </summary>
        private void PurgePool(bool destroyObjects)
        {
            foreach (var pair in _widgetSubscribers)
            {
                pair.Value.Disable();
            }
            
			_widgetSubscribers.Clear();

			foreach (var item in _controlsPool)
			{
				if (destroyObjects && item.gameObject)
				{
					Object.Destroy(item.gameObject);
				}
			}

			_controlsPool.Clear();
		}

        /// <summary>
        /// Wires this controller in as the engine's provider so that layout callbacks reach the
        /// IControlProvider members. Unhandled layout types yield null.
        /// </summary>
        private LayoutBase<UIWidget> InitLayout()
		{
			LayoutBase<UIWidget> layoutEngine;

			switch (LayoutType)
			{
				case ControlsLayoutType.Vertical:
					layoutEngine = new VerticalVirtualLayout<UIWidget>();
					break;
			    default:
					return null;
			}

			layoutEngine.Provider = this;

			return layoutEngine;
		}

		/// <summary>
		/// Anchors the widget's left and right edges to the container. FitToParent uses zero
		/// offsets so that the item spans the container's width.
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

		        // Any other value returns before UpdateAnchors is called.
		        default:
					return;
		    }

			widget.UpdateAnchors();
		}

		/// <summary>
		/// At the top it stores 0, at the bottom the last index, and otherwise the midpoint of the
		/// shown range rounded away from zero. For example, items 3 to 8 give 5.5, which is stored
		/// as 6.
		/// </summary>
		private void RememberPosition()
		{
			if (!RememberScrollPosition)
				return;

			if (Layout.IndexStart == 0)
			{
				_lastScrollPosition = Layout.IndexStart;
				return;
			}

			if (Layout.IndexEnd == _count - 1)
			{
				_lastScrollPosition = Layout.IndexEnd;
				return;
			}

			var index = (Layout.IndexEnd + Layout.IndexStart) / 2d;
			_lastScrollPosition = (int)Math.Round(index, MidpointRounding.AwayFromZero);
		}

        /// <summary>
        /// When the layout reports the offset as running from start to end, the test is whether the
        /// first item is shown; otherwise it is whether the last item, at _count - 1, is shown.
        /// </summary>
        private bool GetIsLastIndex(Vector3 offset)
		{
			if (_layout == null)
				return false;

			bool backward = _layout.IsOffsetFromStartToEnd( offset );

			if (backward)
				return _layout.IndexStart == 0;

			return _layout.IndexEnd == _count - 1;
		}
    }
}
