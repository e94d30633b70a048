/*
 * Base for layouts that position the direct child widgets of their own NGUI widget. Validate runs
 * every Update. It lazily subscribes to its widget's size changes and to its panel's widget add
 * and remove events. When the layout is marked invalid, Validate rebuilds the child list and calls
 * the subclass's RepositionChildren. Enabling, Execute, subscribing, and a direct child being
 * added or removed all mark it invalid; the last of these is deferred to the next Update or
 * LateUpdate. A child's size or alpha change repositions at once. Invalidation spreads to nested
 * child layouts, and the collected reasons are only used for logging.
 */
namespace Assets.Views.Base.Common.Layouts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Views.Base.Common.Initialization;
    using Assets.Views.Base.Common.Misc;
    using Assets.Views.Base.Common.Misc.Attributes;

    using UnityEngine;

    // "check if childs list changed" logic created for better performance / no recollect on every reposition (every frame if widget sizes in animation)
    // SLOT - child widget in panel
    // LAYOUTCHILD - subling layout in panel (IDragCreator, BasePopupUpgrades, VirtualScrollView)

    // comments:
    // LayoutBase use recursive approach and can realize any matrix structure in popups for example (but position calculation should recursive too)
    public abstract class BaseLayout : InstantiateInitBehaviour
    {
        /// <summary>
        /// Reasons are OR-ed into _validateReason, for example OnEnable | AfterSubscribe, and
        /// cleared on each reposition.
        /// </summary>
        [Flags]
        private enum UpdateType
        {
            None = 0,

            OnEnable = 1 << 0,
            Force = 1 << 1,
            AfterSubscribe = 1 << 2,
            OnChildWidgetChanged = 1 << 3,
            OnWidgetsChanged = 1 << 4,
            ForcedAfterFrame = 1 << 5,
            ResetFromParent = 1 << 6
        }

        public bool Log;
        [ObservableProperty(EditedCallbackName = "Execute")]
        public Vector2 Gap;
        /// <summary>
        /// When set, hidden children are still collected and watched for alpha changes. Visibility
        /// is then checked on every enumeration instead of only at collection.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Execute")]
        public bool ConsiderWidgetsAlpha;

        /// <summary>
        /// Participating direct children in sort order. The list is kept until the next collection
        /// so that invalidation can still reach nested layouts.
        /// </summary>
        private readonly List<LayoutTarget> _children = new List<LayoutTarget>();

        protected UIWidget LayoutWidget;

        protected LayoutSort LayoutSort;

        private UIPanel _panel;

        /// <summary>
        /// True while RepositionChildren runs, so size changes it causes on children do not start
        /// another reposition.
        /// </summary>
        private bool _repositioning;

        /// <summary>
        /// _validated says positions are current, and _childrenValidated says the child list is
        /// current. Either one can be reset alone.
        /// </summary>
        private bool _validated;
        private bool _subscribed;

        /// <summary>
        /// Set on start and after panel add or remove events. It makes LateUpdate validate once, in
        /// the same frame.
        /// </summary>
        private bool _needValidateOnLateUpdate;

        private UpdateType _validateReason = UpdateType.None;
        private bool _childrenValidated;

        public event Action OnRepostion;

        /// <summary>
        /// Holds the collected count after collection, then the active count after each reposition.
        /// </summary>
        public int ChildrenCount { get; private set; }

        /// <summary>
        /// True while GetChildren is being enumerated; child change events are ignored meanwhile.
        /// </summary>
        protected bool Enumerating { get; private set; }

        protected override void OnStarting()
        {
            this._needValidateOnLateUpdate = true;
        }

        protected void Update()
        {
            this.Validate();
        }

        protected void LateUpdate()
        {
            if (this._needValidateOnLateUpdate)
            {
                this.Validate();
                this._needValidateOnLateUpdate = false;
            }
        }

        protected sealed override void OnEnabling()
        {
            this.ResetValidated(true, UpdateType.OnEnable);
        }

        protected void OnDisable()
        {
            this.ClearChildren();
            this.Unsubscribe();
        }

        [ContextMenu("Execute Reposition")]
        public void Execute()
        {
            // Marks the child list and positions stale, both here and in nested layouts, then
            // validates immediately.
            this.ResetValidated(true, UpdateType.Force);
            this.Validate();
        }

        public void Validate()
        {
            // Runs before the check because the first successful subscription itself resets
            // validation.
            this.LazySubscribe();
            if (this._validated)
            {
                return;
            }

            // The flag is set before repositioning. Any reset that happens during
            // RepositionChildren is therefore handled by the next Validate.
            this.CollectChildren();
            this._validated = true;
            this.RepositionChildrenImpl();
        }

        /// <summary>
        /// Lazily yields active children, and visible ones too when alpha is considered. Each
        /// child's nested layout and anchors are validated just before it is yielded. Enumerating
        /// is only cleared once the loop runs to the end.
        /// </summary>
        public IEnumerable<UIWidget> GetChildren()
        {
            if (!this._childrenValidated)
            {
                this.CollectChildren();
            }

            this.Enumerating = true;
            for (var i = 0; i < this._children.Count; i++)
            {
                var target = this._children[i];
                if (!target.GetIsEnabledAndVisible(this.ConsiderWidgetsAlpha))
                {
                    continue;
                }

                target.Validate();

                yield return target.Widget;
            }

            this.Enumerating = false;
        }

        private void CollectChildren()
        {
            if (this._childrenValidated)
            {
                return;
            }

            this.ClearChildren();

            // no GetComponentsInChildren - too heavy recursive search on every reposiiton
            // clear opportunity - save hierarchy child indesx as field - do simple compare in Get
            foreach (Transform child in this.transform)
            {
                var wdg = child.GetComponent<UIWidget>();
                if (!wdg)
                {
                    continue;
                }

                var target = new LayoutTarget
                             {
                                 Widget = wdg
                             };

                // Without alpha tracking, inactive children are dropped here. With it, they stay
                // and are filtered in GetChildren.
                if (!this.ConsiderWidgetsAlpha && !target.GetIsEnabledAndVisible(false))
                {
                    continue;
                }

                // slots set from custom layout: for example dynamic populated background layout from child's
                var skipLayout = child.GetComponent<SkipLayout>();
                if (skipLayout)
                {
                    continue;
                }

                wdg.OnSizeChanged += this.OnChildChanged;

                if (this.ConsiderWidgetsAlpha)
                {
                    wdg.FinalAlphaChanged += this.OnChildChanged;
                }

                // Set when the child is itself a layout, so invalidation and validation reach it.
                target.Layout = child.GetComponent<BaseLayout>();

                this._children.Add(target);
            }

            // The order follows LayoutSort when one is present, otherwise ascending depth.
            this._children.Sort(this.SortImpl);

            this.ChildrenCount = this._children.Count;
            this.TryLog("BaseLayout COLLECT, count = " + this.ChildrenCount);
            this._childrenValidated = true;
        }

        private void ClearChildren()
        {
            foreach (var target in this._children)
            {
                if (!target.Widget)
                {
                    continue;
                }

                target.Widget.OnSizeChanged -= this.OnChildChanged;
                // Removing a handler that was never added has no effect, so both are removed
                // whatever ConsiderWidgetsAlpha was.
                target.Widget.FinalAlphaChanged -= this.OnChildChanged;
            }

            this._children.Clear();
            this._childrenValidated = false;
        }

        private void ResetValidated(bool resetChildren, UpdateType reason)
        {
            if (resetChildren)
            {
                // Only flags staleness. The old list stays so the loop below can still reach
                // nested layouts.
                this._childrenValidated = false;
            }

            this._validated = false;

            this._validateReason |= reason;

            // can be only single selected, but use foreach for check nulls
            foreach (var target in this._children)
            {
                if (target.Layout)
                {
                    // Nested layouts get the same reasons plus ResetFromParent, and they reset
                    // their own children in turn.
                    target.Layout.ResetValidated(resetChildren, reason | UpdateType.ResetFromParent);
                }
            }
        }

        private void LazySubscribe()
        {
            if (this._subscribed)
            {
                return;
            }

            this.LayoutWidget = this.GetComponent<UIWidget>();
            this.LayoutSort = this.GetComponent<LayoutSort>();

            // Retried on every Validate until the widget has a panel. Until then, Validate still
            // collects and repositions.
            if (!this.LayoutWidget || !this.LayoutWidget.panel)
            {
                return;
            }

            this.LayoutWidget.OnSizeChanged += this.OnLayoutChanged;

            this._panel = this.LayoutWidget.panel;
            this._panel.OnWidgetAdded += this.PanelWidgetsChanged;
            this._panel.OnWidgetRemoved += this.PanelWidgetsChanged;

            this._subscribed = true;
            // The first successful subscription forces a full rebuild.
            this.ResetValidated(true, UpdateType.AfterSubscribe);
        }

        private void Unsubscribe()
        {
            if (!this._subscribed || !this._panel)
            {
                return;
            }

            this._panel.OnWidgetAdded -= this.PanelWidgetsChanged;
            this._panel.OnWidgetRemoved -= this.PanelWidgetsChanged;

            this._subscribed = false;
        }

        protected virtual void OnLayoutChanged()
        {
        }

        // realtime reposition from some parts of layouts
        protected virtual void OnChildChanged()
        {
            // Without this guard, each placement made while enumerating or repositioning would
            // start another reposition.
            if (this.Enumerating || this._repositioning)
            {
                // dont call reposition on every external widget changes
                return;
            }

            this._validateReason |= UpdateType.ForcedAfterFrame;
            // Unlike panel events, this repositions immediately using the current child list.
            this.RepositionChildrenImpl();
        }

        private void PanelWidgetsChanged(UIWidget uiWidget)
        {
            // Unity reports a destroyed component as false, so events that arrive after
            // destruction are dropped.
            if (!this || !this.transform)
            {
                return;
            }

            // event called by some panel added/removed its widget (any widget in panel), but we check only childs of our layout
            if (!uiWidget || uiWidget.transform.parent != this.transform)
            {
                return;
            }

            // The rebuild happens at the next Update or LateUpdate rather than inside the event.
            this.ResetValidated(true, UpdateType.OnWidgetsChanged);

            // dont call reposition immediate - animations destroy not happend immdeiate (after look on this apoch in can be
            this._needValidateOnLateUpdate = true;

            // this controversial solution slowdown/or gives gc only on recollect and reposition (but for deleted widgets -why we need it;)
            // this propose a trade-off - widgets repositioned with little delay after added/removed from uiPanel (possible better call from update instead late update
        }

        protected void CallOnRepostion()
        {
            if (this.OnRepostion != null)
            {
                this.OnRepostion();
            }
        }

        private void RepositionChildrenImpl()
        {
            this._repositioning = true;

            // Counts active children. This can differ from the collected count when alpha tracking
            // keeps inactive ones.
            this.ChildrenCount = this._children.Count(t => t.Widget && t.Widget.gameObject.activeSelf && t.Widget.gameObject.activeInHierarchy);

            this.TryLog("BaseLayout REPOSITION, count = " + this.ChildrenCount);
            // Cleared before RepositionChildren, so reasons added during it are logged with the
            // next pass.
            this._validateReason = UpdateType.None;
            this.RepositionChildren();
            this._repositioning = false;
        }

        protected abstract void RepositionChildren();

        private class LayoutTarget
        {
            public UIWidget Widget;
            public BaseLayout Layout;

            public bool GetIsEnabledAndVisible(bool considerAlpha)
            {
                // A destroyed widget is never enabled, and alpha visibility only counts when
                // asked.
                return this.Widget && (!considerAlpha || this.Widget.isVisible) && this.GetIsEnabled();
            }

            private bool GetIsEnabled()
            {
                return this.Widget && this.Widget.gameObject.activeSelf && this.Widget.gameObject.activeInHierarchy;
            }

            public void Validate()
            {
                if (this.Layout)
                {
                    this.Layout.Validate();
                }

                // The nested layout goes first, then the widget's anchors, so the widget's size is
                // settled before the parent places it.
                this.Widget.UpdateAnchors();
            }
        }

        protected void SetPosition(UIWidget w, float x, float y)
        {
            // Positions are floored to whole units, so -150.5 becomes -151.
            w.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(y));
            w.Invalidate(true);
        }

        private int SortImpl(LayoutTarget a, LayoutTarget b)
        {
            return this.SortWidgets(a.Widget, b.Widget);
        }

        protected virtual int SortWidgets(UIWidget w1, UIWidget w2)
        {
            if (this.LayoutSort != null)
            {
                return this.LayoutSort.Sort(w1, w2);
            }

            return SortWidgtesByDepth(w1, w2);
        }

        protected static int SortWidgtesByDepth(UIWidget w1, UIWidget w2)
        {
            // Ascending depth: depths 2 and 5 give -3, so the depth-2 widget comes first.
            return w1.depth - w2.depth;
        }

        protected static int SortWidgetsByDepthReverse(UIWidget w1, UIWidget w2)
        {
            return w2.depth - w1.depth;
        }

        private void TryLog(string message)
        {
            if (this.Log)
            {
                // Each message carries the frame number and the accumulated reasons.
                Debug.LogWarningFormat(this.gameObject, "{0} [{1}]: {2}", Time.frameCount, this._validateReason, message);
            }
        }
    }
}
