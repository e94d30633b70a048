/*
 * Draws a numbered ruler along one axis of the global map scroll view from a pool of item widgets.
 * Enabling or SetController moves the drag subscriptions to the map controller and redraws. While
 * the view is being drag-moved, Update redraws from the view's local position and the current
 * scale. Each redraw fades the ruler in and restarts DelayedHide, but only when no drag is in
 * progress; DragFinished restarts it. Items beyond the needed count are deactivated into a cache
 * and reactivated before any new one is instantiated.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Rulers
{
  public class GlobalMapRulerController : MonoBehaviour
  {
    public UIWidget Container;
    public GameObject Template;
    public TargetProperty Type;

    public enum TargetProperty
    {
      X,
      Y
    }

    public float HideDelay = 3.0f;
    public float LabelVisibilityOffset;
    public TweenAlpha Tween;
    private bool _dragging;
    private bool _visible;

    private GlobalMapContext.GlobalMapStates _globalMapCurrentState;
    private GlobalMapScrollViewController _controller;
    private const int ExtraItems = 2;

    protected readonly List<GlobalMapRulerItem> _cache = new List<GlobalMapRulerItem>();
    protected readonly List<GlobalMapRulerItem> _items = new List<GlobalMapRulerItem>();

    private float _scale = 1f;

    protected void Start()
    {
      // The ruler starts fully transparent, so it shows only after the first Show plays the tween
      // forward.
      Container.alpha = 0f;
    }

    protected void OnEnable()
    {
      SetController(MainSceneView.Modules.Map.Controller);
    }

    private void ScrollViewOnDragFinished()
    {
      _dragging = false;

      // Closing while the scroll view is dragging calls this method on an inactive object,
      // where starting a coroutine is invalid.
      if (!gameObject.activeSelf || !gameObject.activeInHierarchy) return;

      StopCoroutine("DelayedHide");
      StartCoroutine("DelayedHide");
    }

    private void ScrollViewOnDragStarted()
    {
      _dragging = true;
    }

    #region Controller

    protected void OnDisable()
    {
      UnsubscribeController();
    }

    public void SetController(GlobalMapScrollViewController controller)
    {
      UnsubscribeController();
      _controller = controller;
      SubscribeController();
      UpdateRuler(_globalMapCurrentState);
    }

    #endregion

    #region Update

    public void UpdateScale(float scale)
    {
      // An unchanged scale returns early, so no item is resized.
      if (Mathf.Abs(scale - _scale) < float.Epsilon) return;
      _scale = scale;
      foreach (var item in _items)
        item.UpdateScale(_scale);
    }

    public void UpdateRuler(GlobalMapContext.GlobalMapStates globalMapState)
    {
      _globalMapCurrentState = globalMapState;
      // The state is stored before this guard, so a later call from SetController or Update still
      // uses the latest map state.
      if (_controller == null || !gameObject.activeInHierarchy || !gameObject.activeSelf) return;

      Show();

      // Restarting the coroutine on each redraw keeps the ruler visible while updates keep
      // arriving.
      StopCoroutine("DelayedHide");
      if (!_dragging)
        StartCoroutine("DelayedHide");

      float pos = 0f;
      switch (Type)
      {
        case TargetProperty.X:
          Vector3 posX = _controller.View.transform.localPosition;
          pos = -posX.x;
          break;

        case TargetProperty.Y:
          Vector3 posY = _controller.View.transform.localPosition;
          pos = -posY.y;
          break;
      }

      // Example: a cell size of 100 at scale 1, pos 1000 and width 800 give startPosition 600,
      // xStartPos 0 and startNum 4.
      float startPosition = pos / _scale - Container.width / 2f;
      int cellSize = (int)(GlobalMapUtils.CellSize / _scale);
      int xStartPos = (int)startPosition%cellSize;
      int startNum = (int)(startPosition/cellSize) - ExtraItems;

      // With those numbers this is 800/100 + 4 = 12 items, two spare cells on each side.
      int itemsOnScreen = Container.width/cellSize + ExtraItems*2;
      EnsureItemsCount(itemsOnScreen);

      // Outside the Normal state each cell's number is multiplied by the integer ratio of CellSize
      // to MapTowerCellSize.
      int mul = (globalMapState != GlobalMapContext.GlobalMapStates.Normal)
                  ? GlobalMapUtils.CellSize/GlobalMapUtils.MapTowerCellSize
                  : 1;

      for (int i = 0; i < _items.Count; i++)
      {
        GlobalMapRulerItem item = _items[i];
        // x below is (i - 2) * Width - xStartPos, the cell's left edge, so items 0 and 1 lie left
        // of the container; a label shows only when that edge is past LabelVisibilityOffset and
        // inside the width.
        float offset = (i - ExtraItems )*item.Width - xStartPos - item.Width/2f;
        item.transform.localPosition = new Vector2(offset, item.transform.localPosition.y);
        item.Value = (startNum + i)*mul;
        float x = offset + item.Width/2f;
        item.LabelVisible = x > LabelVisibilityOffset && x < Container.width;
      }
    }

    protected void Update()
    {
      if (_controller && _controller.isViewDragMove)
        UpdateRuler(_globalMapCurrentState);
    }

    #endregion

    #region Items

    private void EnsureItemsCount(int count)
    {
      while (_items.Count > count) RemoveItem(_items.Count - 1);
      while (_items.Count < count) InstantiateItem();
    }

    protected GlobalMapRulerItem InstantiateItem()
    {
      GlobalMapRulerItem item;
      if (_cache.Count == 0)
      {
        GameObject go = NGUITools.AddChild(gameObject, Template);
        item = go.GetComponent<GlobalMapRulerItem>();
      }
      else
      {
        int index = _cache.Count - 1;
        item = _cache[index];
        _cache.RemoveAt(index);
        item.gameObject.SetActive(true);
      }
      // A cached item may carry an older scale, so its width is reset before reuse.
      item.UpdateScale(_scale);
      _items.Add(item);
      return item;
    }

    protected void RemoveItem(int index)
    {
      GlobalMapRulerItem item = _items[index];
      _items.RemoveAt(index);
      item.gameObject.SetActive(false);
      // Removed items are kept inactive for reuse instead of being destroyed.
      _cache.Add(item);
    }

    protected void RemoveItem(GlobalMapRulerItem item)
    {
      if (item == null) return;
      int index = _items.IndexOf(item);
      RemoveItem(index);
    }

    #endregion

    #region HideShow

    private void Show()
    {
      // The _visible flag keeps repeated calls from replaying the tween.
      if (_visible) return;
      _visible = true;
      Tween.PlayForward();
    }

    private void Hide()
    {
      if (!_visible) return;
      _visible = false;
      Tween.PlayReverse();
    }

    private IEnumerator DelayedHide()
    {
      // A negative HideDelay turns hiding off, so the ruler stays visible.
      if (HideDelay < 0f) yield break;
      yield return new WaitForSeconds(HideDelay);
      Hide();
    }

    #endregion

    #region Subscribiton

    protected void SubscribeController()
    {
      // SetController calls UnsubscribeController first, so handlers are never attached twice to
      // the same controller.
      if (_controller == null) return;
      _controller.DragStarted += ScrollViewOnDragStarted;
      _controller.DragFinished += ScrollViewOnDragFinished;
    }

    protected void UnsubscribeController()
    {
      if (_controller == null) return;
      _controller.DragStarted -= ScrollViewOnDragStarted;
      _controller.DragFinished -= ScrollViewOnDragFinished;
    }

    #endregion
  }
}
