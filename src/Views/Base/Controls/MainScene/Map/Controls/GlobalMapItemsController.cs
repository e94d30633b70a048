/*
 * Keeps one view for each context in an observable set. It creates views from Template as children
 * and reuses released views from a cache. On a change, each added context takes over the view of a
 * removed one where it can, the remaining added contexts take cached or new views, and views of
 * leftover removed contexts are released. Views that are created or reused are queued in Activator
 * and shown a few at a time by a coroutine guarded by ActivationRunning. Changes that arrive while
 * the controller is inactive only set ItemsDirty, and OnEnable then rebuilds from the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Views.Base.Common.Cameras;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
  public abstract class GlobalMapItemsController : MonoBehaviour
  {
    public GameObject Template;

    [SerializeField]
    protected GlobalMapScrollViewController ScrollView;

    public TweenPosition Tween;

    [SerializeField]
    protected CameraZoom CurrentCamera;

    /// <summary>
    /// Set when changes arrive while the controller is inactive; OnEnable then rebuilds everything
    /// instead of re-showing.
    /// </summary>
    protected bool ItemsDirty;

    public float ItemShowDuration = 1f;
    /// <summary>
    /// Passed as the per-call count to both activators on each frame of the activation coroutine.
    /// </summary>
    public int ActivateItemsPerFrame = 3;
    public bool UseTemplateTransform = true;

    [NonSerialized]
    public readonly BoolProperty ActivationRunning = new BoolProperty();

    public virtual GlobalMapScrollViewController CurrentScrollView
    {
      get { return ScrollView; }
    }

    public virtual CameraZoom CurrentCameraZoom
    {
      get { return CurrentCamera; }
    }

    public void MoveScrollViewToPos(MapPosStruct pos, Vector3 offset, Action callback = null)
    {
      Vector3 posViewCam = CurrentScrollView.MapPosToScrollViewPosition(pos);
      CurrentScrollView.View.MoveCameraWithTweener(posViewCam + offset, callback, false, 1f);
    }

    protected virtual void OnDisable()
    {
      // Reset so that OnEnable can start a new activation pass.
      ActivationRunning.Set(false);
    }

    protected virtual void OnEnable()
    {
      if (ItemsDirty)
        ForceUpdateItems();
      else
      {
        // Otherwise the existing views are hidden and queued again so they fade in afresh.
        ReactivateShowing();
        ActivateObjectsSmoothly();
      }

      ItemsDirty = false;
    }

    /// <summary>
    /// Rebuilds the views from the bound collection, e.g. after the map's virtual position changed.
    /// </summary>
    public void ForceUpdate()
    {
      ForceUpdateItems();
    }

    protected abstract void ReactivateShowing();

    protected abstract void ActivateObjectsSmoothly();

    protected abstract void ForceUpdateItems();
  }

  public abstract class GlobalMapItemsController<TView, TContext> : GlobalMapItemsController
    where TView : GlobalMapItemView<TContext>
    where TContext : class, IContext
  {
    private readonly List<TView> _views = new List<TView>();
    private readonly List<TView> _cache = new List<TView>();

    protected readonly PostponedActivator<TView> Activator;
    protected readonly PostponedActivator<TContext> Creator;

    private ObservableSetBase<TContext> _collection;

    public GlobalMapItemsController()
    {
      // Activator queues views for EnableSmooth and Creator queues contexts to build views from;
      // both drain in the same coroutine.
      Activator = new PostponedActivator<TView>(ActivateView);
      Creator = new PostponedActivator<TContext>(CreateView);
    }

    public event Action<TView> ActivatedView;

    protected void OnDestroy()
    {
      Unbind();
      _views.Clear();
      _cache.Clear();
    }

    public virtual void Bind(ObservableSetBase<TContext> collection)
    {
      _collection = collection;
      _collection.Changed += OnItemsChanged;
      // Builds views for the whole collection straight away.
      ForceUpdateItems();
    }

    public virtual void Unbind()
    {
      if (_collection == null)
        return;

      _collection.Changed -= OnItemsChanged;
      _collection = null;
    }

    protected sealed override void ForceUpdateItems()
    {
      if (_collection == null)
        return;

      // Every current view goes back to the cache, then all contexts are treated as newly added,
      // so cached views are reused.
      Clear();
      OnItemsChanged(_collection.Contexts, null);
    }

    private void OnItemsChanged(IEnumerable<TContext> added, IEnumerable<TContext> removed)
    {
      // Если не активен, то выходим
      if (!enabled || !gameObject || !gameObject.activeSelf || !gameObject.activeInHierarchy)
      {
        ItemsDirty = true;
        return;
      }

      // Added and removed contexts are walked in step: the n-th added context takes over the view
      // of the n-th removed one. For example, 3 added and 1 removed retarget one view and take two
      // views from the cache or Template. 1 added and 3 removed retarget one view and release two.
      System.Collections.Generic.IEnumerator<TContext> removedEnumerator = removed != null ? removed.GetEnumerator() : null;
      if (added != null)
      {
        foreach (var cx in added)
        {
          TView view = null;
          if (removedEnumerator != null && removedEnumerator.MoveNext())
          {
            TContext removedCx = removedEnumerator.Current;
            var removedIndex = _views.FindIndex(v => removedCx == v.Context);
            if (removedIndex >= 0)
            {
              view = _views[removedIndex];
              view.SetContext(cx);
              OnViewUpdated(view, cx);
            }
            else
            {
              // A removed context with no view is logged, and the added context then gets a cached
              // or new view instead.
              Debug.LogWarning("Cannot remove cx, id = " + removedCx);
            }
          }

          if (view == null)
          {
            if (_cache.Count > 0)
            {
              // Takes from the end of the cache, which avoids shifting the List.
              int lastIndex = _cache.Count - 1;
              view = _cache[lastIndex];
              _cache.RemoveAt(lastIndex);
              _views.Add(view);
              view.SetContext(cx);
              OnViewUpdated(view, cx);
              Activator.PostponeTargetActivation(view);
            }
            else
            {
              CreateView(cx);
              // CreateView appends the new view, so the last element is the one to queue.
              Activator.PostponeTargetActivation(_views[_views.Count - 1]);
            }
          }
        }
      }
      
      if (removedEnumerator != null)
      {
        // Removed contexts left over after pairing release their views.
        while (removedEnumerator.MoveNext())
          RemoveView(removedEnumerator.Current);
      }
      ActivateObjectsSmoothly();
    }

    protected override void ActivateObjectsSmoothly()
    {
      // No second coroutine is started while a pass is running.
      if (ActivationRunning)
        return;
      if (Activator.Empty && Creator.Empty)
      {
        ActivationRunning.Set(false);
        return;
      }
      ActivationRunning.Set(true);
      StartCoroutine(ActivateAndCreateCouroutine());
    }

    private IEnumerator ActivateAndCreateCouroutine()
    {
      // Pending creations are drained before pending activations, ActivateItemsPerFrame per call,
      // with a yield of one frame while TryActivateObjects reports unfinished work.
      if (!Creator.Empty)
      {
        while (!Creator.TryActivateObjects(ActivateItemsPerFrame))
          yield return null;
      }
      if (!Activator.Empty)
      {
        while (!Activator.TryActivateObjects(ActivateItemsPerFrame))
          yield return null;
      }
      ActivationRunning.Set(false);
    }

    private void CreateView(TContext cx)
    {
      var viewObject = NGUITools.AddChild(gameObject, Template);
      var view = viewObject.GetComponent<TView>();
      // Initialize runs before SetContext, so the view's controller and fade are set up before it
      // binds.
      view.Initialize(this);

      if (UseTemplateTransform)
      {
        viewObject.transform.localRotation = Template.transform.localRotation;
        viewObject.transform.localScale = Template.transform.localScale;
      }

      _views.Add(view);
      view.SetContext(cx);
      OnViewUpdated(view, cx);
    }

    private void RemoveView(TContext cx)
    {
      // Matches with Equals on the view's context, whereas the pairing in OnItemsChanged compares
      // references.
      int removedIndex = _views.FindIndex(v => v.Context.Equals(cx));
      if (removedIndex < 0)
        return;

      var view = _views[removedIndex];
      _views.RemoveAt(removedIndex);
      DeactivateView(view);
      // The released view stays a hidden child so later additions can reuse it.
      _cache.Add(view);
    }

    private void ActivateView(TView view)
    {
      view.EnableSmooth();
      if (ActivatedView != null)
        ActivatedView(view);
    }

    private void DeactivateView(TView view)
    {
      // Dropped from the pending activation queue so that a hidden view is not shown again.
      Activator.RemoveTarget(view);
      view.DisableSmooth();
    }

    protected virtual void OnViewUpdated(TView created, TContext cx){ }

    private void Clear()
    {
      foreach (var view in _views)
      {
        // Each view is detached from its context before it is cached.
        view.SetContext(null);
        DeactivateView(view);
        _cache.Add(view);
      }
      Activator.Clear();
      Creator.Clear();
      _views.Clear();
    }

    protected override void ReactivateShowing()
    {
      Activator.Clear();
      foreach (var view in _views)
      {
        DeactivateView(view);
        Activator.PostponeTargetActivation(view);
      }
    }

    public TView FindView(Predicate<TContext> predicate)
    {
      // Searches only the active views, not the cached ones, and returns null when none matches.
      return _views.Find(v => predicate(v.Context));
    }

    [ContextMenu("Clear Cache")]
    public void ClearCache()
    {
      // Destroys the cached views and forgets them; active views are left as they are.
      foreach (var tView in _cache)
        Destroy(tView);

      _cache.Clear();
    }
  }
}
