/*
 * The base for layouts that arrange the direct child UIWidgets of their own object. Work is lazy:
 * enabling, Execute, widgets under this transform being added to or removed from the panel, or a
 * child's alpha changing all clear a validated flag. Update and LateUpdate then call Validate,
 * which first subscribes to the layout widget and its panel, collects and sorts children once, and
 * calls the subclass's RepositionChildren. A child's size change repositions at once unless a
 * reposition or enumeration is in progress. Resets propagate to nested child layouts, and
 * GetChildren validates each nested layout as it yields it, so inner sizes are settled before the
 * outer layout reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
	public abstract class BaseLayout : InstantiateInitBehaviour
	{
		/// <summary>
		/// These flags are only combined into _validateReason for the log message and are cleared
		/// at every reposition. They do not change behavior.
		/// </summary>
		[Flags]
		protected enum UpdateType
		{
			None = 0,
			OnEnable = 1,
			Force = 2,
			AfterSubscribe = 4,
			OnChildWidgetChanged = 8,
			OnWidgetsChanged = 16,
			ForcedAfterFrame = 32,
			ResetFromParent = 64
		}

		private class LayoutTarget
		{
		    public UIWidget Widget;

		    public BaseLayout Layout;

			public bool GetIsEnabledAndVisible(bool considerAlpha)
			{
				if (considerAlpha)
				{
					// Counting alpha also excludes fully transparent or invisible widgets.
					return Widget && GetIsEnabled() && Widget.alpha > 0.0f && Widget.isVisible;
				}
				else
				{
					return Widget && GetIsEnabled();
				}
			}

			private bool GetIsEnabled()
			{
				return Widget && Widget.gameObject.activeSelf && Widget.gameObject.activeInHierarchy;
			}

			/// <summary>
			/// The nested layout is validated before anchors are updated, so the parent reads the
			/// child's final size.
			/// </summary>
			public void Validate()
			{
				if (Layout)
				{
					Layout.Validate();
				}

				Widget.UpdateAnchors();
			}
		}

		[SuppressMessage("Code Analysis", "CS1591:MissingXmlCommentForPubliclyVisibleTypeOrMember", Justification = "Just action")]
		public event Action OnRepostion;

		public bool Log;

		/// <summary>
		/// Kept in sort order. It is rebuilt only when _childrenValidated is false.
		/// </summary>
		private readonly List<LayoutTarget> _children = new List<LayoutTarget>();

		protected UIWidget LayoutWidget;

		protected LayoutSort LayoutSort;

		private UIPanel _panel;

        private bool _repositioning;

        private bool _validated;
		
		private bool _subscribed;
		
		/// <summary>
		/// Set from Start and from panel and alpha events, so changes raised after this component's
		/// Update are still applied in the same frame.
		/// </summary>
		private bool _needValidateOnLateUpdate;

		private UpdateType _validateReason;

		private bool _childrenValidated;


		[ObservableProperty(EditedCallbackName = "Execute")]
		public Vector2 Gap;

		[ObservableProperty(EditedCallbackName = "Execute")]
        public bool ConsiderWidgetsAlpha;

		public int ChildrenCount { get; private set; }

		protected bool Enumerating { get; private set; }

		protected virtual bool RecursiveValidate
		{
			get
			{
				return false;
			}
		}

		protected override void OnStarting()
		{
			_needValidateOnLateUpdate = true;
		}

		protected virtual void OnUpdating()
		{
		}

		protected void Update()
		{
			OnUpdating();
			// Runs every frame. It does little unless something has reset _validated or
			// subscription is still pending.
			Validate();
		}

		protected void LateUpdate()
		{
			if (_needValidateOnLateUpdate)
			{
				Validate();
				_needValidateOnLateUpdate = false;
			}
		}

		[SuppressMessage("Code Analysis", "CS0114:HidesInheritedMemberMissingOverrideKeyword", Justification = "Hides intentionally")]
		protected sealed override void OnEnabling()
        {
            ResetValidated(true, UpdateType.OnEnable);
		}

		protected void OnDisable()
		{
			// Dropping the children removes the per-widget handlers. The next Validate after
			// re-enabling subscribes again and forces a full rebuild.
			ClearChildren();
			Unsubscribe();
		}

		[ContextMenu("Execute Reposition")]
		public void Execute()
		{
			ResetValidated(true, UpdateType.Force);
			Validate();
		}

		/// <summary>
		/// _validated is set before repositioning, so a Validate reached during the reposition
		/// returns early instead of recursing. When RecursiveValidate is true, the second call does
		/// work only if the reposition marked the layout dirty again, for example via CallSortImpl.
		/// </summary>
		public void Validate()
		{
			LazySubscribe();

			if (_validated)
			{
				return;
			}

			CollectChildren();

			_validated = true;

			RepositionChildrenImpl();

			if (RecursiveValidate)
			{
				Validate();
			}
		}

		/// <summary>
		/// This is an iterator, so collection and nested validation happen only as the caller
		/// enumerates. Enumerating blocks OnChildChanged from repositioning while child layouts
		/// resize.
		/// </summary>
		public IEnumerable<UIWidget> GetChildren()
		{
			if (!_childrenValidated)
			{
				CollectChildren();
			}
			Enumerating = true;
			for (int i = 0; i < _children.Count; ++i)
			{
				LayoutTarget target = _children[i];
				if (!target.GetIsEnabledAndVisible(ConsiderWidgetsAlpha))
				{
					continue;
				}
				//Allow the layout to adjust its size
				target.Validate();
				yield return target.Widget;
			}
			Enumerating = false;
		}

		private void CollectChildren()
		{
			if (_childrenValidated)
			{
				return;
			}

			ClearChildren();

			foreach (Transform child in transform)
			{
				UIWidget widget = child.GetComponent<UIWidget>();
				if (!widget)
				{
					continue;
				}
                LayoutTarget target = new LayoutTarget
                {
                    Widget = widget
                };

                // Collection ignores alpha, so transparent widgets stay subscribed and are
                // filtered later, at enumeration time, when ConsiderWidgetsAlpha is set.
                if (!target.GetIsEnabledAndVisible(false))
				{
					continue;
				}

				// Children carrying SkipLayout are left out and get no handlers.
				SkipLayout skip = child.GetComponent<SkipLayout>();
				if (skip)
				{
					continue;
				}

				widget.OnSizeChanged += OnChildChanged;
			    if (ConsiderWidgetsAlpha)
			    {
			        widget.FinalAlphaChanged += OnWidgetAlphaChanged;
			    }

			    target.Layout = child.GetComponent<BaseLayout>();
				_children.Add(target);
			}

            // The sort puts hidden widgets first and orders visible ones by SortWidgets.
            _children.Sort(SortImpl);
			UpdateChildrenCount();
			TryLog("BaseLayout COLLECT, count = " + ChildrenCount);

			_childrenValidated = true;
		}

		private void ClearChildren()
		{
		    foreach (LayoutTarget target in _children)
			{
			    if (!target.Widget)
			    {
			        continue;
			    }
			    target.Widget.OnSizeChanged -= OnChildChanged;
                if (ConsiderWidgetsAlpha)
                {
                    target.Widget.FinalAlphaChanged -= OnWidgetAlphaChanged;
                }
			}
			_children.Clear();
			_childrenValidated = false;
		}

        /// <summary>
        /// Marks this layout dirty and ORs in the reason, then does the same for every nested
        /// layout already collected, tagging them ResetFromParent. Before the first collection
        /// there are no nested layouts to reach.
        /// </summary>
        protected void ResetValidated(bool resetChildren, UpdateType reason)
        {
            if (resetChildren)
            {
                _childrenValidated = false;
            }

            _validated = false;
            _validateReason |= reason;

            foreach (LayoutTarget layoutTarget in _children)
            {
                if (layoutTarget.Layout)
                {
                    layoutTarget.Layout.ResetValidated(resetChildren, reason | UpdateType.ResetFromParent);
                }
            }
        }

	    /// <summary>
	    /// Retries on every Validate until the widget is attached to a panel. The final reset makes
	    /// the first real pass recollect children.
	    /// </summary>
	    private void LazySubscribe()
		{
			if (_subscribed)
			{
				return;
			}

			LayoutWidget = GetComponent<UIWidget>();
		    LayoutSort = GetComponent<LayoutSort>();
			if (!LayoutWidget || !LayoutWidget.panel)
			{
				return;
			}

			LayoutWidget.OnSizeChanged += OnLayoutChanged;

			_panel = LayoutWidget.panel;

			_panel.OnWidgetAdded += PanelWidgetsChanged;
			_panel.OnWidgetRemoved += PanelWidgetsChanged;

			_subscribed = true;

            ResetValidated(true, UpdateType.AfterSubscribe);
		}

		private void Unsubscribe()
		{
			if (!_subscribed)
			{
				return;
			}

			if (_panel)
			{
				_panel.OnWidgetAdded -= PanelWidgetsChanged;
				_panel.OnWidgetRemoved -= PanelWidgetsChanged;
			}

			if (LayoutWidget)
			{
				LayoutWidget.OnSizeChanged -= OnLayoutChanged;
			}

			_subscribed = false;
		}

		[SuppressMessage("Code Analysis", "CS0114:HidesInheritedMemberMissingOverrideKeyword", Justification = "Hides intentionally")]
		protected virtual void OnLayoutChanged()
		{
		}

		[SuppressMessage("Code Analysis", "CS0114:HidesInheritedMemberMissingOverrideKeyword", Justification = "Hides intentionally")]
		protected virtual void OnChildChanged()
		{
            // These guards stop a child's size change, caused by this layout's own positioning or
            // by nested validation during enumeration, from starting a second, re-entrant
            // reposition.
            if (!Enumerating && !_repositioning)
            {
                _validateReason |= UpdateType.ForcedAfterFrame;
                RepositionChildrenImpl();
            }
		}

        private void OnWidgetAlphaChanged(UIWidget uiWidget)
        {
            // The check on this catches a destroyed component whose handlers are still registered.
            if (!this || !transform)
            {
                return;
            }

            ResetValidated(true, UpdateType.OnChildWidgetChanged);
            _needValidateOnLateUpdate = true;
        }

        private void PanelWidgetsChanged(UIWidget uiWidget)
        {
            if (!this || !transform)
            {
                return;
            }

            // Only widgets parented directly under this transform affect the layout.
            if (!uiWidget || uiWidget.transform.parent != transform)
            {
                return;
            }

            ResetValidated(true, UpdateType.OnWidgetsChanged);
            _needValidateOnLateUpdate = true;
        }

		protected void CallOnRepostion()
		{
			if (OnRepostion != null)
			{
				OnRepostion();
			}
		}

		private void RepositionChildrenImpl()
		{
			_repositioning = true;

			UpdateChildrenCount();
			TryLog("BaseLayout REPOSITION, count = " + ChildrenCount);
			_validateReason = UpdateType.None;
			RepositionChildren();

			_repositioning = false;
		}

		protected abstract void RepositionChildren();

		protected void SetPosition(UIWidget w, float x, float y)
		{
			// Positions are floored to whole units. Invalidate(true) then refreshes the widget and
			// its children.
			w.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(y));
			w.Invalidate(true);
		}

		/// <summary>
		/// Re-sorts the existing children and marks the layout dirty without recollecting them.
		/// </summary>
		protected void CallSortImpl()
		{
			_children.Sort(SortImpl);
			ResetValidated(false, UpdateType.None);
		}

		[SuppressMessage("Code Analysis", "CS0114:HidesInheritedMemberMissingOverrideKeyword", Justification = "Hides intentionally")]
		private int SortImpl(LayoutTarget a, LayoutTarget b)
		{
            bool aIsEnabled = a.GetIsEnabledAndVisible(ConsiderWidgetsAlpha);
            bool bIsEnabled = b.GetIsEnabledAndVisible(ConsiderWidgetsAlpha);
            int enabled = aIsEnabled.CompareTo(bIsEnabled);
			// false compares below true, so disabled entries sort before enabled ones. Two
			// disabled entries count as equal, and only two enabled ones reach SortWidgets.
			if (enabled != 0 || !aIsEnabled || !bIsEnabled)
			{
				return enabled;
			}
			return SortWidgets(a.Widget, b.Widget);
		}

        [SuppressMessage("Code Analysis", "CS0114:HidesInheritedMemberMissingOverrideKeyword", Justification = "Hides intentionally")]
        protected virtual int SortWidgets(UIWidget w1, UIWidget w2)
        {
            if (LayoutSort != null)
            {
                return LayoutSort.Sort(w1, w2);
            }
		    // Ascending depth, with no LayoutSort present.
		    return SortWidgtesByDepth(w1, w2);
        }

        protected static int SortWidgtesByDepth(UIWidget w1, UIWidget w2)
        {
            return w1.depth - w2.depth;
        }

        protected static int SortWidgetsByDepthReverse(UIWidget w1, UIWidget w2)
        {
            return w2.depth - w1.depth;
        }

		private void UpdateChildrenCount()
		{
			// Transparent or invisible children are left out of the count only when alpha is
			// considered.
			ChildrenCount = ConsiderWidgetsAlpha ? _children.Count(t => t.GetIsEnabledAndVisible(true)) : _children.Count;
		}

		private void TryLog(string message)
		{
			if (!Log)
			{
				return;
			}

			// Logs the frame number and the reasons accumulated since the last reposition.
			Debug.LogWarningFormat(gameObject, "{0} [{1}]: {2}", Time.frameCount, _validateReason, message);
		}
	}
}
