/*
 * Maintains one item view per context of an observable set and reuses views instead of destroying
 * them. `Bind` subscribes to the set and rebuilds everything. On each change, every added context
 * first retargets the view of a removed context. Failing that, it takes a cached view or
 * instantiates `Template`, and leftover removed views fade out into the cache. New views are
 * queued in `Activator` and shown a few per frame by a coroutine, while `ActivationRunning`
 * reports that work. Changes arriving while inactive only set `ItemsDirty`, and `OnEnable` then
 * rebuilds all views; otherwise `OnEnable` fades the existing views in again.
 */
using System.Collections;
using UnityEngine;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System.Collections.Generic;
using System;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    using Extensions.Cameras;

    public abstract class GlobalMapItemsController : MonoBehaviour
    {
        /// <summary>
        /// Prefab instantiated under this object by `CreateView`; its root must carry the `TView`
        /// component.
        /// </summary>
        public GameObject Template;

        [SerializeField]
        protected GlobalMapScrollViewController ScrollView;

        public TweenPosition Tween;

        [SerializeField]
        protected CameraZoom CurrentCamera;

        /// <summary>
        /// Set when changes arrive while the controller is inactive, so `OnEnable` rebuilds instead
        /// of replaying the fade.
        /// </summary>
        protected bool ItemsDirty;

        /// <summary>
        /// Fade-in length in seconds read by each view's `AnimateShow`.
        /// </summary>
        public float ItemShowDuration = 1f;

        /// <summary>
        /// Maximum items taken from each queue per frame by the activation coroutine.
        /// </summary>
        public int ActivateItemsPerFrame = 3;

        /// <summary>
        /// When true, instantiated views copy the template's local rotation and scale.
        /// </summary>
        public bool UseTemplateTransform = true;

        /// <summary>
        /// True while the activation coroutine is draining the queues.
        /// </summary>
        [NonSerialized]
        public readonly BoolProperty ActivationRunning = new BoolProperty();

        public abstract void ForceUpdate();

        protected abstract void ReactivateShowing();

        protected abstract void ActivateObjectsSmoothly();

        protected abstract void ForceUpdateItems();

        public virtual GlobalMapScrollViewController CurrentScrollView
        {
            get{ return ScrollView; }
        }

        public virtual CameraZoom CurrentCameraZoom
        {
            get{ return CurrentCamera; }
        }

        /// <summary>
        /// Converts the map position to a scroll view point, adds `offset` and tweens the camera
        /// there; `callback` is passed to the tweener.
        /// </summary>
        public void MoveScrollViewToPos(MapPosStruct pos, Vector3 offset, Action callback = null)
        {
            var point = CurrentScrollView.MapPosToScrollViewPosVirtual(pos);
            CurrentScrollView.View.MoveCameraWithTweener(point + offset, callback, false, 1f);
        }

        protected virtual void OnDisable()
        {
            // Deactivation stops the coroutine, so the flag is reset; left true,
            // `ActivateObjectsSmoothly` would return early forever.
            ActivationRunning.Set(false);
        }

        protected virtual void OnEnable()
        {
            if (ItemsDirty)
            {
                ForceUpdateItems();
            }
            else
            {
                ReactivateShowing();
                ActivateObjectsSmoothly();
            }
            ItemsDirty = false;
        }
    }

    public abstract class GlobalMapItemsController<TView, TContext> : GlobalMapItemsController where TView : GlobalMapItemView<TContext> where TContext : GlobalMapItemContext
    {
        /// <summary>
        /// `_views` holds views that currently show a context; `_cache` holds detached views
        /// waiting to be reused, still in the hierarchy.
        /// </summary>
        private readonly List<TView> _views = new List<TView>();
        private readonly List<TView> _cache = new List<TView>();

        private ObservableSetBase<TContext> _collection;

        public event Action<TView> ActivatedView;

        /// <summary>
        /// `Activator` fades queued views in; `Creator` builds views for queued contexts and is
        /// drained first.
        /// </summary>
        protected readonly PostponedActivator<TView> Activator;
        protected readonly PostponedActivator<TContext> Creator;

        public GlobalMapItemsController()
        {
            Activator = new PostponedActivator<TView>(ActivateViewSmooth);
            Creator = new PostponedActivator<TContext>(CreateView);
        }

        protected void OnDestroy()
        {
            Unbind();
            _views.Clear();
            _cache.Clear();
        }

        /// <summary>
        /// Rebuilds every view from the collection immediately after subscribing.
        /// </summary>
        public virtual void Bind(ObservableSetBase<TContext> collection)
        {
            _collection  = collection;
            _collection.Changed += OnItemsChangedAction;
            ForceUpdateItems();
        }

        public virtual void Unbind()
        {
            if (_collection == null)
            {
                return;
            }
            _collection.Changed -= OnItemsChangedAction;
            _collection = null;
        }

        /// <summary>
        /// Re-places every view that has a context at its context's current position.
        /// </summary>
        public override void ForceUpdate()
        {
            foreach (var view in _views)
            {
                if (view.Context != null)
                {
                    view.ForceUpdatePosition(view.Context.Position.Value);
                }
            }
        }

        /// <summary>
        /// Moves every view to the cache, then treats the whole collection as added, so all views
        /// come back from the cache before any new ones are instantiated.
        /// </summary>
        protected sealed override void ForceUpdateItems()
        {
            if (_collection == null)
            {
                return;
            }
            Clear(true);
            OnItemsChanged(_collection.Contexts, null, true);
        }

        private void OnItemsChangedAction(IEnumerable<TContext> added, IEnumerable<TContext> removed)
        {
            OnItemsChanged(added, removed, true);
        }

        /// <summary>
        /// Added contexts are paired in order with removed ones. For example, added [A, B, C] and
        /// removed [X, Y] make A reuse X's view and B reuse Y's, while C takes a cached or new
        /// view. Retargeted views are not queued, since they are already shown. If a removed
        /// context has no view, a warning is logged and the added one falls back to the cache.
        /// </summary>
        private void OnItemsChanged(IEnumerable<TContext> added, IEnumerable<TContext> removed, bool smooth = true)
        {
            if (!enabled 
                || !gameObject 
                || !gameObject.activeSelf 
                || !gameObject.activeInHierarchy)
            {
                ItemsDirty = true;
                return;
            }

            // One enumerator spans the loop, so removed contexts consumed by pairing are not
            // removed again below.
            var removedEnumerator = removed != null ? removed.GetEnumerator() : null;
            if (added != null)
            {
                foreach (var addedCx in added)
                {
                    TView newView = null;

                    if (removedEnumerator != null && removedEnumerator.MoveNext())
                    {
                        var removedCx = removedEnumerator.Current;
                        var removedInd = _views.FindIndex(v => removedCx == v.Context);

                        if (removedInd >= 0)
                        {
                            newView = _views[removedInd];
                            newView.SetContext(addedCx);
                            OnViewUpdated(newView, addedCx);
                        }
                        else
                        {
                            Debug.LogWarning("Cannot remove cx, id = " + removedCx);
                        }
                    }
                    if (newView == null)
                    {
                        if (_cache.Count > 0)
                        {
                            // Takes from the end so `RemoveAt` does not shift the list.
                            var cacheInd = _cache.Count - 1;
                            newView = _cache[cacheInd];

                            _cache.RemoveAt(cacheInd);
                            _views.Add(newView);
                            newView.SetContext(addedCx);
                            OnViewUpdated(newView, addedCx);

                            if (smooth)
                            {
                                Activator.PostponeTargetActivation(newView);
                            }
                            else
                            {
                                ActivateView(newView);
                            }
                        }
                        else
                        {
                            // `CreateView` appends to `_views`, so the new view is the last entry.
                            CreateView(addedCx);
                            newView = _views[_views.Count - 1];

                            if (smooth)
                            {
                                Activator.PostponeTargetActivation(newView);
                            }
                            else
                            {
                                ActivateView(newView);
                            }
                        }
                    }
                }
            }
            if (removedEnumerator != null)
            {
                // Removed contexts left over after pairing lose their views to the cache.
                while (removedEnumerator.MoveNext())
                {
                    RemoveView(removedEnumerator.Current);
                }
            }

            if (smooth)
            {
                ActivateObjectsSmoothly();
            }
        }

        /// <summary>
        /// Returns early if draining is already under way; otherwise starts the coroutine only when
        /// either queue has work.
        /// </summary>
        protected override void ActivateObjectsSmoothly()
        {
            if (ActivationRunning)
            {
                return;
            }

            if (Activator.Empty && Creator.Empty)
            {
                ActivationRunning.Set(false);
                return;
            }

            ActivationRunning.Set(true);
            StartCoroutine(ActivateAndCreateCouroutine());
        }

        /// <summary>
        /// Creation finishes before any activation starts; each loop handles up to
        /// `ActivateItemsPerFrame` items and waits a frame until its queue is empty.
        /// </summary>
        private IEnumerator ActivateAndCreateCouroutine()
        {
            if (!Creator.Empty)
            {
                while (!Creator.TryActivateObjects(ActivateItemsPerFrame))
                {
                    yield return null;
                }
            }
            if (!Activator.Empty)
            {
                while (!Activator.TryActivateObjects(ActivateItemsPerFrame))
                {
                    yield return null;
                }
            }
            ActivationRunning.Set(false);
        }

        /// <summary>
        /// `Initialize` runs before `SetContext` so the view has its controller when it binds;
        /// queuing for activation is left to the caller.
        /// </summary>
        private void CreateView(TContext cx)
        {
            var go = NGUITools.AddChild(gameObject, Template);
            var newView = go.GetComponent<TView>();

            newView.Initialize(this);

            if (UseTemplateTransform)
            {
                go.transform.localRotation = Template.transform.localRotation;
                go.transform.localScale = Template.transform.localScale;
            }

            _views.Add(newView);
            newView.SetContext(cx);
            OnViewUpdated(newView, cx);
        }

        /// <summary>
        /// Fades the view out and caches it rather than destroying it.
        /// </summary>
        private void RemoveView(TContext cx)
        {
            var removeInd = _views.FindIndex(v => v.Context.Equals(cx));

            if (removeInd < 0)
            {
                return;
            }

            var viewToRemove = _views[removeInd];
            _views.RemoveAt(removeInd);

            DeactivateViewSmooth(viewToRemove);
            _cache.Add(viewToRemove);
        }

        private void ActivateViewSmooth(TView view)
        {
            view.EnableSmooth();
            if(ActivatedView != null)
            {
                ActivatedView(view);
            }
        }

        private void ActivateView(TView view)
        {
            view.gameObject.SetActive(true);
            if(ActivatedView != null)
            {
                ActivatedView(view);
            }
        }

        /// <summary>
        /// Removing the view from the queue keeps a pending activation from showing it again after
        /// it is hidden.
        /// </summary>
        private void DeactivateViewSmooth(TView view)
        {
            Activator.RemoveTarget(view);
            view.DisableSmooth();
        }

        private void DeactivateView(TView view)
        {
            Activator.RemoveTarget(view);
            view.gameObject.SetActive(false);
        }

        protected virtual void OnViewUpdated(TView created, TContext cx)
        {

        }

        /// <summary>
        /// Clears each view's context before hiding it, so the view unbinds, then empties both
        /// queues.
        /// </summary>
        private void Clear(bool smooth = true)
        {
            foreach (var view in _views)
            {
                view.SetContext(null);
                if (smooth)
                {
                    DeactivateViewSmooth(view);
                }
                else
                {
                    DeactivateView(view);
                }
                _cache.Add(view);
            }
            Activator.Clear();
            Creator.Clear();
            _views.Clear();
        }

        /// <summary>
        /// Hides every current view and queues each for a fresh fade-in.
        /// </summary>
        protected override void ReactivateShowing()
        {
            Activator.Clear();
            foreach (var view in _views)
            {
                DeactivateViewSmooth(view);
                Activator.PostponeTargetActivation(view);
            }
        }

        public TView FindView(Predicate<TContext> predicate)
        {
            return _views.Find(v => predicate(v.Context));
        }
            
        /// <summary>
        /// Passes each cached view to `Destroy` and empties the cache; later additions then
        /// instantiate from `Template`.
        /// </summary>
        [ContextMenu("Clear Cache")]
        public void ClearCache()
        {
            foreach (var cachedView in _cache)
            {
                Destroy(cachedView);
            }
            _cache.Clear();
        }
    }
}
