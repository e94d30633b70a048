/*
 * Keeps one child view per element of a ContextList found at Path, pooling views instead of
 * destroying them. Bind subscribes to the list's Added and Removed events. Each added context
 * takes a deactivated view from _cache, or instantiates Template under this object, and becomes
 * the next entry of _views. Removals and Unbind deactivate views and push them back onto _cache,
 * so views move between the two lists rather than being destroyed. The base UpdateContext runs
 * Unbind, Bind and OnChange in that order, so a rebind first parks the views in the pool and then
 * refills them from the full list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Managing;
using Assets.Dependencies.Utility;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings
{
    public class ContextListBinding : Bindings.Core.Binding, IItemPostInitProvider
    {
        /// <summary>
        /// Prefab instantiated only when _cache is empty; if it is missing at that point,
        /// FectchEnabledView throws.
        /// </summary>
        public GameObject Template;

        /// <summary>
        /// When true, each bound view's GameObject is renamed to its index in _views.
        /// </summary>
        public bool SetItemsNames = true;

        /// <summary>
        /// Active views in order of addition; index i shows the i-th context added since the last
        /// Unbind.
        /// </summary>
        private readonly List<VariableDataContext> _views = new List<VariableDataContext>();
        /// <summary>
        /// Deactivated views waiting for reuse, taken from the end like a stack.
        /// </summary>
        private readonly List<VariableDataContext> _cache = new List<VariableDataContext>();

        private ContextList _list;

        /// <summary>
        /// Raised only for freshly instantiated items, not for views reused from _cache.
        /// </summary>
        public event OnInitGameObjectDelegate ItemPostInit;

        /// <summary>
        /// Raised after each batch of additions or removals has been applied to _views.
        /// </summary>
        public event Action Updated;

        /// <summary>
        /// Forwards subscriptions to the bound list. While _list is null, add and remove do
        /// nothing, so handlers attached before Bind are dropped, and handlers stay on whichever
        /// list was bound when they were added.
        /// </summary>
        public event ContextList.ChangedDelegate ListUpdated
        {
            add
            {
                if (_list != null)
                {
                    _list.Updated += value;
                }
            }
            remove
            {
                if (_list != null)
                {
                    _list.Updated -= value;
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public IEnumerable<GameObject> GetExistingObjects()
        {
            // Iterates lazily over _views, so changing the views while enumerating makes the List
            // enumerator throw InvalidOperationException.
            foreach (VariableDataContext it in _views)
            {
                yield return it.gameObject;
            }
        }

        protected override void Bind()
        {
            IContextCollection coll = FindCollection(Path);
            // A missing collection leaves _list null, which turns Unbind, OnChange and ListUpdated
            // into no-ops.
            if (coll == null)
            {
                return;
            }

            // Any other IContextCollection type throws instead of binding.
            if (!(coll is ContextList))
            {
                throw new InvalidOperationException(string.Format("Wrong collection type = {0}, expected = {1}", coll.GetType(), typeof(ContextList)));
            }

            _list = coll as ContextList;
            _list.Added += ListOnAdded;
            _list.Removed += ListOnRemoved;
        }

        protected override void Unbind()
        {
            if (_list == null)
            {
                return;
            }

            _list.Added -= ListOnAdded;
            _list.Removed -= ListOnRemoved;
            // The Where uses Unity's bool conversion to skip destroyed views; each surviving view
            // loses its context, is hidden and moves to _cache.
            foreach (VariableDataContext cell in _views.Where(view => view))
            {
                cell.SetContext(null);
                if (cell.gameObject == null)
                {
                    continue;
                }
                    
                cell.gameObject.SetActive(false);
                _cache.Add(cell);
            }

            // Entries skipped above are cleared as well, so they are no longer tracked by either
            // list.
            _views.Clear();
        }

        protected override void OnChange()
        {
            if (_list != null)
            {
                // Runs right after Bind, when _views is empty, so every element of the list gets a
                // view, reusing the views Unbind pooled.
                ListOnAdded(new SmartIEnumerable<IContext>(_list));
            }
        }

        private void ListOnAdded(SmartIEnumerable<IContext> added)
        {
            foreach (IContext cx in added)
            {
                FectchEnabledView(cx);
            }

            RaiseUpdated();
        }

        private void ListOnRemoved(SmartIEnumerable<IContext> removed)
        {
            // Only the counts are compared: views are trimmed from the end until _views.Count
            // equals _list.Count, e.g. 5 views and a list of 3 deactivate the views at indices 4
            // and 3.
            while (_views.Count != _list.Count)
            {
                RemoveLastView();
            }

            RaiseUpdated();
        }

        private void FectchEnabledView(IContext cx)
        {
            if (_cache.Count > 0)
            {
                // Reuses the most recently pooled view; InitInstance runs before SetActive(true),
                // so the view is activated with its new context already set.
                int index = _cache.Count - 1;
                VariableDataContext view = _cache[index];
                _cache.RemoveAt(index);
                InitInstance(view, cx);
                view.gameObject.SetActive(true);
            }
            else
            {
                // Unity's bool conversion treats a destroyed prefab reference as missing too.
                if (!Template)
                {
                    throw new InvalidOperationException("Cannot instantiate instance of prefab. Template is null");
                }

                // The callback gets the new child, ensures it carries an ItemDataContext, binds it
                // to cx and then raises ItemPostInit.
                gameObject.AddChildWithInit(Template, go =>
                    {
                        var idc = go.GetOrAddComponent<NGUI.Extensions.Bindings.Collections.ItemDataContext>();
                        InitInstance(idc, cx);
                        ProcessCreatedItem(go);
                    }, true);
            }
        }

        private void RemoveLastView()
        {
            int index = _views.Count - 1;
            if (index < 0)
            {
                return;
            }

            VariableDataContext lastView = _views[index];
            _views.RemoveAt(_views.Count - 1);
            // The view keeps its context; it is only hidden and pushed onto _cache for the next
            // addition.
            lastView.gameObject.SetActive(false);

            _cache.Add(lastView);
        }

        private void InitInstance(VariableDataContext item, IContext cx)
        {
            // A null or destroyed item is neither bound nor added to _views.
            if (!item)
            {
                return;
            }

            item.SetContext(cx);
            _views.Add(item);
            if (SetItemsNames)
            {
                // E.g. the third view added since the last Unbind is named "2".
                item.gameObject.name = (_views.Count - 1).ToString(CultureInfo.InvariantCulture);
            }
        }

        protected void ProcessCreatedItem(GameObject item)
        {
            if (ItemPostInit != null)
            {
                ItemPostInit(item);
            }
        }

        protected void RaiseUpdated()
        {
            if (Updated != null)
            {
                Updated();
            }
        }
    }
}
