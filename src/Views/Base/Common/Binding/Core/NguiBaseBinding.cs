/*
 * Base for components that attach to data contexts found up the scene hierarchy and resolve
 * properties, commands and collections from them. Subclasses declare their paths in RegisterPaths
 * and subscribe and unsubscribe in Bind and Unbind. UpdateContext runs the cycle: register paths
 * once, unbind, collect the ancestor NguiDataContext components and master paths, bind, then push
 * an initial OnChange. While the component cannot update, the cycle is deferred and replayed from
 * OnEnabling. Contexts are cached in _dataContexts from nearest to farthest, and a path's Depth
 * indexes that list.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Initialization;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.Core
{
    public abstract class NguiBaseBinding : InstantiateInitBehaviour, IBinding
    {
        private readonly List<BindingPath> _paths = new List<BindingPath>();
        private readonly List<NguiDataContext> _dataContexts = new List<NguiDataContext>();

        /// <summary>
        /// Set once, so RegisterPaths runs a single time per instance, even across ClearBinding.
        /// </summary>
        private bool _pathsRegistered;
        /// <summary>
        /// Marks an update that was skipped while the component could not update; LazyContextUpdate
        /// consumes it on the next enable.
        /// </summary>
        private bool _contextDirty;
        /// <summary>
        /// Makes NotifyControllers walk the hierarchy once; ClearBinding resets it to force a new
        /// walk.
        /// </summary>
        private bool _controllersUpdated;

        protected abstract void RegisterPaths();

        protected NguiBaseBinding()
        {
        }

        public event Action OnBindingValueProcessed;

        protected virtual bool CanUpdateContext
        {
            get
            {
                // All four conditions must hold; while any fails and lazy updating is on,
                // UpdateContext only marks the context dirty.
                return IsStarted && gameObject.activeSelf && gameObject.activeInHierarchy && enabled;
            }
        }

        protected virtual bool UseLazyContextUpdate
        {
            get { return true; }
        }

        protected virtual bool CheckControllersEveryUpdate
        {
            get { return false; }
        }

        protected bool ContextUpdating { get; private set; }

        [ContextMenu("Force Update Context")]
        public void UpdateContext()
        {
            // Unity's overloaded bool test is false for destroyed components, so calls that arrive
            // after destruction are ignored.
            if (!this) return;

            ContextUpdating = true;

            RegisterPathsInternal();

            // Old subscriptions are dropped before the possible deferral, so a deferred binding
            // stays detached until the replayed update rebinds it.
            Unbind();

            if (TryPostponeContextUpdate()) return;

            NotifyControllers();

            Bind();

            // Fires once after binding, so the view picks up current values without waiting for a
            // property change.
            OnChange();

            ContextUpdating = false;
        }

        public void ResetContext()
        {
            Unbind();
        }

        /// <summary>
        /// Besides unbinding, this forgets the cached data contexts so the next UpdateContext walks
        /// the hierarchy again.
        /// </summary>
        public void ClearBinding()
        {
            ResetContext();
            _dataContexts.Clear();
            _controllersUpdated = false;
        }

        private void RegisterPathsInternal()
        {
            if (_pathsRegistered) return;

            _pathsRegistered = true;
            RegisterPaths();
        }

        /// <summary>
        /// A null path is replaced through the ref with an empty one, so the caller's field is
        /// non-null afterwards. The empty path is still registered and is later rejected by
        /// GetDataContext with an error.
        /// </summary>
        protected void RegisterPath(ref BindingPath path)
        {
            if (path == null)
            {
                path = new BindingPath(string.Empty);
            }
            _paths.Add(path);
        }

        /// <summary>
        /// Null and empty paths are not registered at all, so they never receive master paths.
        /// </summary>
        protected void RegisterNotEmptyPath(BindingPath path)
        {
            if (path != null && !path.Empty)
            {
                _paths.Add(path);
            }
        }

        protected void Awake()
        {
            OnAwake();
        }

        protected sealed override void OnEnabling()
        {
            LazyContextUpdate();
            OnEnabled();
        }

        protected sealed override void OnStarting()
        {
            OnStart();
            UpdateContext();
        }

        protected void OnDestroy()
        {
            Unbind();
            OnDestroyed();
        }

        private NguiDataContext GetDataContext(BindingPath path)
        {
            if (path == null)
            {
                Debug.LogError("BindingPath cannot be null", this);
                return null;
            }

            path.Validate();

            if (path.Empty)
            {
                Debug.LogError("BindingPath cannot be empty", this);
                return null;
            }

            // An unregistered path is only logged; it is still resolved, but it took part in no
            // master-path walk.
            if (!_paths.Contains(path))
            {
                Debug.LogError("BindingPath is not registered: " + path, this);
            }

            // Negative depths count as 0, the nearest context. With contexts [nearest, next],
            // depth 1 gives the next one and depth 2 gives null.
            int depth = path.Depth < 0 ? 0 : path.Depth;

            if (_dataContexts.Count == 0) return null;
            // A max-depth path takes the farthest context collected, however many there are.
            if (path.IsMaxDepth) return _dataContexts[_dataContexts.Count - 1];

            return depth < 0 || depth >= _dataContexts.Count ? null : _dataContexts[depth];
        }

        protected IContext GetContext(BindingPath path)
        {
            NguiDataContext context = GetDataContext(path);
            return context == null ? null : context.Context;
        }

        protected Delegate FindCommand(BindingPath path)
        {
            IContext context = GetContext(path);
            if (context == null)
            {
                return null;
            }
            // Any exception from the lookup is swallowed and reported as null, the same as a
            // missing context.
            try
            {
                return context.FindCommand(path, this);
            }
            catch
            {
                return null;
            }
        }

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
            Property property = FindProperty(path);
            if (property == null)
            {
                return null;
            }
            var notFound = property as NotFoundProperty;
            // There is no nested-type check, so the cast yields null when the property holds
            // another type; a NotFoundProperty is converted instead.
            return notFound != null ? notFound.Convert<T>() : property as Property<T>;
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

        /// <summary>
        /// Overrides that compute derived values call BaseOnChange to raise
        /// OnBindingValueProcessed.
        /// </summary>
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
            // With lazy updating off, the update proceeds even while inactive or disabled.
            if (UseLazyContextUpdate && !CanUpdateContext)
            {
                _contextDirty = true;
                return true;
            }
            return false;
        }

        private void LazyContextUpdate()
        {
            if (UseLazyContextUpdate && _contextDirty && CanUpdateContext)
            {
                _contextDirty = false;
                UpdateContext();
            }
        }

        /// <summary>
        /// Detaches this binding's OnChange handler and nulls the caller's field, so a second call
        /// does nothing.
        /// </summary>
        protected void Unsubscribe(ref Property p)
        {
            if (p != null)
            {
                p.OnChange -= OnChange;
                p = null;
            }
        }

        protected void Unsubscribe<T>(ref Property<T> p)
        {
            if (p != null)
            {
                p.OnChange -= OnChange;
                p = null;
            }
        }

        [ContextMenu("Notify Controllers")]
        private void NotifyControllers()
        {
            // After the first walk the cached contexts are reused, unless
            // CheckControllersEveryUpdate is true or ClearBinding has reset the flag.
            if (_controllersUpdated && !CheckControllersEveryUpdate) return;

            _controllersUpdated = true;
            _dataContexts.Clear();

            int maxDepth = 0;

            for (int i = 0; i < _paths.Count; i++)
            {
                BindingPath path = _paths[i];
                path.Validate();
                int depth = path.Depth;
                if (depth > maxDepth) maxDepth = depth;
                // Master paths are rebuilt on every walk, and clearing them here keeps them from
                // piling up.
                path.ClearMasterPaths();
            }

            NguiIgnoreMasterPath ignore = GetComponent<NguiIgnoreMasterPath>();
            // The value is -1 when no NguiIgnoreMasterPath is present, which never skips a master
            // path.
            int ignoreCount = ignore == null ? -1 : ignore.IgnoreCount;

            Transform go = gameObject.transform;
            // Walks from this object up through its parents, counting data contexts. The loop
            // stops at the root or once currentDepth exceeds maxDepth, that is after maxDepth + 1
            // contexts; with maxDepth 0 it stops at the first object holding a NguiDataContext.
            for (int currentDepth = 0; go != null && currentDepth <= maxDepth; go = go.parent)
            {
                var dataContext = go.GetComponent<NguiDataContext>();
                if (dataContext != null)
                {
                    currentDepth++;
                    _dataContexts.Add(dataContext);
                }

                // Called after the increment, so depth-0 paths see masters from this object up to,
                // but not including, the object holding the first context. A master on the object
                // holding the d-th context serves depth-d paths.
                ProcessMasterPath(go, currentDepth, ref ignoreCount);
            }
        }

        private void ProcessMasterPath(Transform go, int currentDepth, ref int ignoreCount)
        {
            var master = go.GetComponent<NguiMasterPath>();

            if (master != null)
            {
                // Post-decrement: with IgnoreCount 1, the nearest master found is skipped and all
                // later ones apply, whichever depth it would have served.
                if (ignoreCount-- > 0) return;

                for (int pathNum = 0; pathNum < _paths.Count; pathNum++)
                {
                    BindingPath path = _paths[pathNum];
                    int pathDepth = path.Depth < 0 ? 0 : path.Depth;
                    if (pathDepth == currentDepth)
                    {
                        // Masters are added in walk order, nearest first.
                        path.AddMasterPath(master.MasterPath);
                    }
                }
            }
        }
    }
}
