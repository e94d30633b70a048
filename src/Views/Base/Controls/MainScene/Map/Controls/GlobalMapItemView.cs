/*
 * Provides the base view for items placed on the global map. GlobalMapItemDataContext stores the
 * owning controller and then calls OnIntializing. GlobalMapItemView uses that call to fade the
 * item in, ties title alpha to camera zoom, places the item on the cell grid with an offset, and
 * binds or unbinds its context as it is enabled, disabled or smoothly hidden. The generic subclass
 * swaps contexts by unbinding the old one before binding the new, and _binded keeps Bind and
 * Unbind paired so neither runs twice in a row.
 */
using System;
using System.Collections;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Buttons;
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
  public class GlobalMapItemDataContext : NguiVariableDataContext
  {
    public GlobalMapItemsController Controller { get; private set; }

    public void Initialize(GlobalMapItemsController controller)
    {
      Controller = controller;
      OnIntializing();
    }

    /// <summary>
    /// Sealed so that subclasses react through OnContextUpdated, which runs after the base update.
    /// </summary>
    protected sealed override void UpdateContext()
    {
      base.UpdateContext();
      OnContextUpdated();
    }

    protected virtual void OnContextUpdated()
    {
    }

    protected virtual void OnIntializing()
    {
    }
  }

  public abstract class GlobalMapItemView : GlobalMapItemDataContext, ICameraZoomListener
  {
    public GameObject Holder;
    public Transform Main;

    public DragHandler ImageClickHandler;
    public UIWidget TitleWidget;
    public bool NeedChangeAlphaByScale = false;

    public Renderer[] TitleRenderers;
    public Renderer[] OtherRenderers;

    private IEnumerator _runningShowAnimation;

    private bool _binded;
    private float _titleAlpha;
    private float _alpha;

    public float CurrentScale { get; set; }

    /// <summary>
    /// When false, EnableSmooth and DisableSmooth only toggle the GameObject instead of fading and
    /// rebinding.
    /// </summary>
    protected virtual bool CanDisableSmooth { get { return true; } }

    /// <summary>
    /// Setting this pushes the value to TitleWidget, if there is one, and to every title renderer.
    /// </summary>
    protected float TitleAlpha
    {
      get { return _titleAlpha; }
      set
      {
        if (TitleWidget)
          TitleWidget.alpha = value;

        foreach (var r in TitleRenderers)
          r.SetAlpha(value);

        _titleAlpha = value;
      }
    }

    protected float Alpha
    {
      get { return _alpha; }
      set
      {
        foreach (var r in OtherRenderers)
          r.SetAlpha(value);

        if (ImageRenderer)
          ImageRenderer.SetAlpha(value);

        _alpha = value;
      }
    }

    protected virtual void Start()
    {
      InitClickHandler(ImageClickHandler);
    }

    protected override void OnIntializing()
    {
      StartAnimatedShow();
      OnIntialized();
    }

    public void EnableSmooth()
    {
      if (!CanDisableSmooth)
      {
        gameObject.SetActive(true);
        return;
      }

      // Если не активен, то выходим
      if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        return;
      // Binds before starting the fade; a fade that is already running is left to finish.
      BindInternal();
      if (_runningShowAnimation == null)
        StartAnimatedShow();
    }

    public void DisableSmooth()
    {
      if (!CanDisableSmooth)
      {
        gameObject.SetActive(false);
        return;
      }

      // Stops the fade and drops to fully transparent at once, before unbinding.
      if (_runningShowAnimation != null)
        StopCoroutine(_runningShowAnimation);
      _runningShowAnimation = null;
      Alpha = 0;
      TitleAlpha = 0;
      UnbindInternal();
    }

    protected void OnEnable()
    {
      BindInternal();
    }

    protected void OnDisable()
    {
      // Clearing the handle lets EnableSmooth start a new fade after the view is enabled again.
      _runningShowAnimation = null;
      UnbindInternal();
    }

    public virtual void OnCameraZoomed(CameraZoom zoom)
    {
      if (zoom != null)
        ChangeMenuAlpha(zoom.Zoom, zoom.MinZoom, zoom.MaxZoom);
    }

    private float _titleAlphaZoomCoef = 1f;

    protected void ChangeMenuAlpha(float zoom, float minZoom, float maxZoom)
    {
      // Zoom drives title alpha only when the feature is on, no fade is running and the context is
      // bound.
      if (!NeedChangeAlphaByScale || _runningShowAnimation != null || !_binded)
        return;

      // Linear in zoom: 1 at minZoom and 0 at maxZoom. For example, a min of 1, a max of 5 and a
      // zoom of 2 give 0.75.
      _titleAlphaZoomCoef = (maxZoom - zoom)/(maxZoom - minZoom);
      TitleAlpha = _titleAlphaZoomCoef;
    }

    protected virtual void UpdatePositionBySizeOnChange()
    {
    }

    /// <summary>
    /// Обновляет позицию с учетом оффсета
    /// </summary>
    protected void UpdatePosition(MapPosStruct pos)
    {
      // The holder offset is applied before Main is moved, and PositionUpdated fires last.
      ApplyOffset(pos);
      UpdatePosition(pos, GlobalMapUtils.CellSize);

      if (PositionUpdated != null)
        PositionUpdated();
    }

    protected void UpdateTowerPosition(MapPosStruct pos)
    {
      UpdatePosition(pos, GlobalMapUtils.MapTowerCellSize);
    }

    protected virtual void UpdatePosition(MapPosStruct pos, int cellSize)
    {
      var yImage = ImageSize.y;
      // Centres the image vertically in the cell; with an inverted Y axis the offset is measured
      // from the other edge. For example, a cell of 100 and an image height of 60 give 20, or 80
      // when inverted.
      var deltaY = (cellSize - yImage)*.5f;

      if (GlobalMapUtils.Instance.InvertMapAxisY) deltaY = cellSize - deltaY;

      var currentPosition = Main.localPosition;
      var newPosition = GlobalMapUtils.Instance.ConvertToRealPosition(pos, cellSize,
                                                        new Vector2(cellSize*.5f, deltaY));

      // Writes the position only when a coordinate moves by more than 0.001, so repeated updates
      // to the same cell leave the transform alone.
      if (Mathf.Abs(currentPosition.x - newPosition.x) > 0.001f ||
          Mathf.Abs(currentPosition.y - newPosition.y) > 0.001f)
        Main.localPosition = newPosition;
    }

    protected virtual void ApplyOffset(MapPosStruct pos)
    {
      SetOffset(pos, (int)ImageSize.x, (int)ImageSize.y);
    }

    protected void SetOffset(MapPosStruct pos, int width, int height)
    {
      var currentPosition = Holder.transform.localPosition;
      var newX = GlobalMapUtils.GetOffset(pos.X, width);
      var newY = GlobalMapUtils.GetOffset(pos.Y, height);

      if (Mathf.Abs(currentPosition.x - newX) > 0.001f || Mathf.Abs(currentPosition.y - newY) > 0.001f)
      {
        var offset = new Vector3(newX, newY);
        Holder.transform.localPosition = offset;
      }
    }

    [ContextMenu("Apply Random offset")]
    public void ApplyRandomOffset()
    {
      // Editor helper that feeds coordinates 0 to 99 into ApplyOffset to preview the offset.
      var x = (int)(UnityEngine.Random.value * 100);
      var y = (int)(UnityEngine.Random.value * 100);
      ApplyOffset(new MapPosStruct(x, y));
    }



    protected void InitClickHandler(DragHandler handler)
    {
      if (handler == null)
        return;

      handler.Clicked += ImageClickHandlerOnClickEvent;
      // Without a controller, the handler keeps whatever DragCamera it already has.
      if (Controller != null)
        handler.DragCamera = Controller.CurrentScrollView.View;
    }

    protected void OnIntialized()
    {
      // Controller is used here without a null check, so Initialize must be given a controller.
      if (Controller.CurrentCameraZoom != null)
        Controller.CurrentCameraZoom.SendMessageToRoot(gameObject, true);
    }

    protected virtual void ImageClickHandlerOnClickEvent()
    {
      AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
    }

    protected void UnbindInternal()
    {
      if (!_binded)
        return;

      if (Context != null)
        Unbind();
      _binded = false;
    }

    protected void BindInternal()
    {
      if (_binded)
        return;

      if (Context != null)
        Bind();
      _binded = true;
    }

    private void StartAnimatedShow()
    {
      // A coroutine cannot start on an inactive or disabled view, so the fade is skipped here and
      // EnableSmooth can start it later.
      if (!enabled || !gameObject.activeSelf || !gameObject.activeInHierarchy)
        return;
      
      // Refreshes _titleAlphaZoomCoef before the fade caps the title alpha by it.
      if (Controller != null)
        OnCameraZoomed(Controller.CurrentCameraZoom);

      Alpha = 0f;
      TitleAlpha = 0f;
      _runningShowAnimation = AnimateShow();
      StartCoroutine(_runningShowAnimation);
    }

    private IEnumerator AnimateShow()
    {
      float goingTime = 0f,
            duration = Controller.ItemShowDuration;

      while (Alpha < 1 && goingTime < duration)
      {
        // Each frame closes a growing share of the remaining gap to 1, where the share is elapsed
        // time over duration. The loop also ends once duration has passed, and alpha is then
        // forced to 1.
        var alpha = Mathf.Min(1f, Alpha + (1f - Alpha)*goingTime/duration);
        Alpha = alpha;
        TitleAlpha = NeedChangeAlphaByScale ? Mathf.Min(alpha, _titleAlphaZoomCoef) : alpha;
        yield return null;
        goingTime += Time.deltaTime;
      }

      Alpha = 1f;
      _runningShowAnimation = null;

      // With no fade running any more, the zoom handler can set the title alpha to its final zoom
      // value.
      if (Controller != null)
        OnCameraZoomed(Controller.CurrentCameraZoom);
    }

    public abstract UnityEngine.SpriteRenderer ImageRenderer { get; }
    public abstract Vector2 ImageSize { get; }
    public event Action PositionUpdated;

    protected abstract void Bind();
    protected abstract void Unbind();
  }

  public abstract class GlobalMapItemView<TContext> : GlobalMapItemView
    where TContext : class, IContext
  {
    /// <summary>
    /// Hides the base Context with a typed one; SetContext sets both.
    /// </summary>
    public new TContext Context { get; private set; }

    public void SetContext(TContext context)
    {
      // Passing the same reference does nothing. Otherwise the old context is unbound first, and
      // the new one is bound only if the component is enabled; with a null context Bind is
      // skipped.
      if (Context == context)
        return;

      UnbindInternal();
      TContext baseContext = context;
      Context = baseContext;
      base.Context = baseContext;
      UpdateContext();
      if (enabled)
        BindInternal();
    }
  }
}
