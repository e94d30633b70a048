/*
 * Abstract base for binding components: it resolves binding paths against DataContext components
 * found on this object and its ancestors, and lets subclasses attach in Bind and detach in Unbind.
 * UpdateContext drives the cycle: register paths once, Unbind, postpone if the object cannot
 * update yet, collect contexts and master paths in NotifyControllers, then Bind and OnChange. A
 * postponed update sets _contextDirty and is replayed by OnEnabling once CanUpdateContext holds.
 * Lookups go through GetDataContext, which picks a collected DataContext by the path's depth, and
 * the Find helpers turn exceptions from the context into null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core
{
    public abstract class BaseBinding : InstantiateInitBehaviour, IBinding
    {
        /// <summary>
        /// Paths registered by the subclass; NotifyControllers reads their depths and attaches
        /// master paths to them.
        /// </summary>
        private readonly List<BindingPath> _paths = new List<BindingPath>();
        /// <summary>
        /// DataContexts collected from this transform upward, nearest first, so index 0 serves
        /// depth 0.
        /// </summary>
        private readonly List<DataContext> _dataContexts = new List<DataContext>();
        /// <summary>
        /// Set before RegisterPaths runs, so paths are registered once per instance, even across
        /// ClearBinding.
        /// </summary>
        private bool _pathsRegistered;
        /// <summary>
        /// Set when an update was postponed; cleared when LazyContextUpdate replays it.
        /// </summary>
        private bool _contextDirty;
        /// <summary>
        /// Cleared only by ClearBinding, which forces the next update to collect contexts again.
        /// </summary>
        private bool _controllersUpdated;

        public event Action OnBindingValueProcessed;

        protected virtual bool CanUpdateContext
        {
            get
            {
                // All conditions must hold; an inactive parent alone makes this false through
                // activeInHierarchy.
                return IsStarted && gameObject.activeSelf && gameObject.activeInHierarchy && enabled;
            }
        }

        protected virtual bool UseLazyContextUpdate
        {
            get
            {
                // When true, updates requested while CanUpdateContext is false wait for the next
                // enable; overriding with false makes UpdateContext bind at once.
                return true;
            }
        }

        protected virtual bool CheckControllersEveryUpdate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// <para>Indicates that binding is now connected to context.</para>
        /// <para>If it's false, all changes will be stored in cache and provided after binding of context.</para>
        /// </summary>
        protected bool ContextUpdating { get; private set; }

        [ContextMenu("Force Update Context")]
        public void UpdateContext()
        {
            // this can be called after destroy (sync update), we don't want to get error message in this case.
            if (!this)
            {
                return;
            }
            // Stays true when the update is postponed, because the early return skips the reset
            // below.
            ContextUpdating = true;
            RegisterPathsInternal();
            // Unbind runs before the postponement check, so a postponed binding stays detached
            // until the update is replayed.
            Unbind();
            if (TryPostponeContextUpdate())
            {
                return;
            }

            // Contexts must be collected before Bind, because the Find helpers read _dataContexts.
            NotifyControllers();
            Bind();
            OnChange();

            ContextUpdating = false;
        }

        public void ResetContext()
        {
            // Detaches without clearing collected contexts, so the next UpdateContext can reuse
            // them.
            Unbind();
        }

        /// <summary>
        /// Unbind and clear all bind states. Use this when you want to reuse _binding instance on different game objects
        /// </summary>
        public void ClearBinding()
        {
            ResetContext();
            // Drops collected contexts and makes NotifyControllers walk the hierarchy again on the
            // next update; registered paths are kept.
            _dataContexts.Clear();
            _controllersUpdated = false;
        }

        protected abstract void RegisterPaths();

        private void RegisterPathsInternal()
        {
            if (_pathsRegistered)
            {
                return;
            }

            _pathsRegistered = true;
            RegisterPaths();
        }

        protected void RegisterPath(ref BindingPath path)
        {
            if (path == null)
            {
                // A null field is replaced through ref, so the field and _paths share one instance
                // and master paths added later reach the field.
                path = new BindingPath(string.Empty);
            }

            _paths.Add(path);
        }

        protected void RegisterNotEmptyPath(BindingPath path)
        {
            // Null and empty paths are skipped here, unlike RegisterPath.
            if (path != null && !path.Empty)
            {
                _paths.Add(path);
            }
        }

        protected void Awake()
        {
            OnAwake();
        }

        protected override sealed void OnEnabling()
        {
            // Replays an update that was postponed while the object was inactive or disabled.
            LazyContextUpdate();
            OnEnabled();
        }

        protected override sealed void OnStarting()
        {
            OnStart();
            // OnStart runs before the first UpdateContext, so subclasses can prepare before
            // binding.
            UpdateContext();
        }

        protected void OnDestroy()
        {
            // Detaches from contexts before the subclass's OnDestroyed hook runs.
            Unbind();
            OnDestroyed();
        }

        private DataContext GetDataContext(BindingPath path)
        {
            if (path == null)
            {
                Debug.LogError("BindingPath cannot be null", this);
                return null;
            }
            
            // Parsing first makes Empty and Depth reflect the parsed string.
            path.Validate();
            if (path.Empty)
            {
                Debug.LogError("BindingPath cannot be empty", this);
                return null;
            }

            // An unregistered path is only logged; the lookup continues.
            if (!_paths.Contains(path))
            {
                Debug.LogError("BindingPath is not registered: " + path, this);
            }

            // Paths without a '#' prefix have Depth -1 and resolve to the nearest DataContext;
            // "#1.Name" picks the second one found going up.
            int ind = path.Depth >= 0 ? path.Depth : 0;
            if (_dataContexts.Count == 0)
            {
                return null;
            }

            if (path.IsMaxDepth)
            {
                // A "##" path takes the farthest DataContext collected.
                return _dataContexts[_dataContexts.Count - 1];
            }

            // A depth beyond the collected contexts yields null, e.g. "#3.Name" with two
            // collected.
            return ind < 0 || ind >= _dataContexts.Count ? null : _dataContexts[ind];
        }

        protected IContext GetContext(BindingPath path)
        {
            DataContext dContext = GetDataContext(path);
            return dContext == null ? null : dContext.Context;
        }

        [ExcludeFromCodeCoverage]
        protected Delegate FindCommand(BindingPath path)
        {
            IContext context = GetContext(path);
            if (context == null)
            {
                return null;
            }

            // Any exception from the context is swallowed and reported as not found.
            try
            {
                return context.FindCommand(path, this);
            }
            catch
            {
                return null;
            }
        }

        [ExcludeFromCodeCoverage]
        protected Property FindProperty(BindingPath path)
        {
            IContext context = GetContext(path);
            if (context == null)
            {
                return null;
            }

            try
            {
                return context.FindProperty(path, this);
            }
            catch
            {
                return null;
            }
        }

        [ExcludeFromCodeCoverage]
        protected IContextCollection FindCollection(BindingPath path)
        {
            IContext context = GetContext(path);
            if (context == null)
            {
                return null;
            }

            try
            {
                return context.FindCollection(path, this);
            }
            catch
            {
                return null;
            }
        }

        protected Property<T> FindProperty<T>(BindingPath path)
        {
            Property prop = FindProperty(path);

            if (prop == null)
            {
                return null;
            }

            // A NotFoundProperty is converted to the requested type; any other property of a
            // different type becomes null through the cast.
            var npr = prop as NotFoundProperty;
            if (npr != null)
            {
                return npr.Convert<T>();
            }

            return prop as Property<T>;
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
        }

        protected virtual void OnChange()
        {
            BaseOnChange();
        }

        protected void BaseOnChange()
        {
            if (OnBindingValueProcessed != null)
            {
                OnBindingValueProcessed();
            }
        }

        protected virtual void OnDestroyed()
        {
        }

        private bool TryPostponeContextUpdate()
        {
            // Postpones only when lazy updates are on and the object cannot update now.
            if (UseLazyContextUpdate && !CanUpdateContext)
            {
                _contextDirty = true;
                return true;
            }
                
            return false;
        }

        private void LazyContextUpdate()
        {
            // The flag is cleared before replaying; if the replay is postponed again,
            // TryPostponeContextUpdate sets it anew.
            if (UseLazyContextUpdate && _contextDirty && CanUpdateContext)
            {
                _contextDirty = false;
                UpdateContext();
            }
        }

        protected void Unsubscribe(ref Property p)
        {
            if (p == null)
            {
                return;
            }
            // Detaches OnChange and nulls the caller's field; a null field makes this a no-op.
            p.OnChange -= OnChange;
            p = null;
        }

        protected void Unsubscribe<T>(ref Property<T> p)
        {
            if (p == null)
            {
                return;
            }
            p.OnChange -= OnChange;
            p = null;
        }

        [ContextMenu("Notify Controllers")]
        private void NotifyControllers()
        {
            // Contexts are collected once unless a subclass opts in; this run replaces the
            // contents of _dataContexts.
            if (_controllersUpdated && !CheckControllersEveryUpdate)
            {
                return;
            }
            _controllersUpdated = true;
            _dataContexts.Clear();

            int depth = 0;
            // Finds the deepest registered depth, which bounds the walk up the hierarchy, and
            // clears master paths so they are rebuilt below.
            for (int i = 0; i < _paths.Count; i++)
            {
                BindingPath path = _paths[i];
                path.Validate();
                int pdepth = path.Depth;
                if (pdepth > depth)
                {
                    depth = pdepth;
                }
                path.ClearMasterPaths();
            }

            var ignorePath = GetComponent<IgnoreMasterPath>();
            // -1 when no IgnoreMasterPath is present, so no master path is skipped.
            int ignoreCount = ignorePath == null ? -1 : ignorePath.IgnoreCount;

            Transform xform = gameObject.transform;
            // curDepth counts the DataContexts found; the walk stops at the root or after depth +
            // 1 of them, e.g. a deepest depth of 1 collects up to two, and a MaxDepth path walks
            // to the root.
            for (int curDepth = 0; xform != null && curDepth <= depth; xform = xform.parent)
            {
                var cp = xform.GetComponent<DataContext>();
                if (cp != null)
                {
                    curDepth++;
                    _dataContexts.Add(cp);
                }

                // Runs for every transform visited, after curDepth has counted a DataContext on
                // that same transform.
                ProcessMasterPath(xform, curDepth, ref ignoreCount);
            }
        }

        private void ProcessMasterPath(Transform go, int currentDepth, ref int ignoreCount)
        {
            BindingMasterPath mp = go.GetComponent<BindingMasterPath>();
            if (mp != null)
            {
                // The post-decrement skips the first IgnoreCount master paths met going up, e.g. 2
                // skips two and applies the third.
                if (ignoreCount-- > 0)
                {
                    return;
                }

                for (int i = 0; i < _paths.Count; i++)
                {
                    BindingPath path = _paths[i];
                    // A master path applies to paths whose depth equals the number of DataContexts
                    // seen so far: one found before any DataContext serves depth-0 paths, and one
                    // beside the nearest DataContext serves depth-1 paths.
                    int pdepth = path.Depth >= 0 ? path.Depth : 0;
                    if (pdepth == currentDepth)
                    {
                        path.AddMasterPath(mp.MasterPath);
                    }
                }
                    
            }
        }
    }
}
