/*
 * Base behaviour for one item on the global map. It places `Main` at the item's map cell and
 * shifts `Holder` within that cell. It fades its renderers in with a coroutine when shown, and it
 * dims its title as the camera zooms out. The `_binded` flag pairs the subclass `Bind` and
 * `Unbind` calls, which are reached from `OnEnable`/`OnDisable`, `EnableSmooth`/`DisableSmooth`
 * and `SetContext`, so each runs once per transition. The owning controller, handed in through
 * `Initialize` by `GlobalMapItemsController`, provides the show duration, the camera zoom and the
 * scroll view, and it must be set before the fade starts.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Controls
{
    using System.Collections;
    using Base.Common.Misc;
    using Extensions.Buttons;
    using Extensions.Cameras;

    public abstract class GlobalMapItemView : GlobalMapItemDataContext, ICameraZoomListener
    {
        /// <summary>
        /// Parent object that receives the per-position offset in `SetOffset`; `Main` is moved
        /// separately to the cell's real position in `UpdatePosition`.
        /// </summary>
        public GameObject Holder;

        public Transform Main;

        public DragHandler ImageClickHandler;

        public UIWidget TitleWidget;

        /// <summary>
        /// When true, the title alpha follows the camera zoom through `ChangeMenuAlpha`, and the
        /// fade-in caps the title at the zoom-derived value.
        /// </summary>
        public bool NeedChangeAlphaByScale;

        /// <summary>
        /// `TitleRenderers` are faded by `TitleAlpha` and `OtherRenderers` by `Alpha`; both setters
        /// iterate these arrays directly, so they must be assigned, even if empty.
        /// </summary>
        public Renderer[] TitleRenderers;
        public Renderer[] OtherRenderers;

        public abstract SpriteRenderer ImageRenderer { get; }

        public abstract Vector2 ImageSize { get; }

        /// <summary>
        /// Non-null only while `AnimateShow` is running; `ChangeMenuAlpha` is skipped during that
        /// time and `EnableSmooth` uses it to avoid starting a second fade.
        /// </summary>
        private IEnumerator _runningShowAnimation;
        /// <summary>
        /// Set to true by `BindInternal` even when there is no context, so a later `BindInternal`
        /// with a context will not call `Bind` until `UnbindInternal` runs.
        /// </summary>
        private bool _binded;

        /// <summary>
        /// Last title alpha derived from zoom; starting at 1 keeps the title fully visible until
        /// the first zoom is applied.
        /// </summary>
        private float _titleAlphaZoomCoef = 1f;
        public event Action PositionUpdated;

        public float CurrentScale { get; set; }

        /// <summary>
        /// When false, `EnableSmooth` and `DisableSmooth` just toggle the GameObject, with no fade
        /// and no explicit bind change.
        /// </summary>
        protected virtual bool CanDisableSmooth
        {
            get { return true; }
        }

        /// <summary>
        /// The setter pushes the value to the optional widget and to every title renderer; the
        /// getter returns the cached value rather than reading the renderers back.
        /// </summary>
        protected float TitleAlpha
        {
            get { return _titleAlpha; }
            set
            {
                if (TitleWidget)
                {
                    TitleWidget.alpha = value;
                }

                foreach (var titleRenderer in TitleRenderers)
                {
                    titleRenderer.SetAlpha(value);
                }

                _titleAlpha = value;
            }
        }

        /// <summary>
        /// Fades the image renderer, when present, together with the other renderers;
        /// `ImageRenderer` comes from the subclass and may be null.
        /// </summary>
        protected float Alpha
        {
            get { return _alpha; }
            set {
                foreach (var rendererCollection in OtherRenderers)
                {
                    rendererCollection.SetAlpha(value);
                }
                if (ImageRenderer)
                {
                    ImageRenderer.SetAlpha(value);
                }
                
                _alpha = value;
            }
        }

        protected virtual void Start()
        {
            InitClickHandler(ImageClickHandler);
        }

        protected abstract void Bind();
        protected abstract void Unbind();

        /// <summary>
        /// Starts the fade first, then hands the object to the controller's camera zoom through
        /// `OnIntialized`.
        /// </summary>
        protected override void OnIntializing()
        {
            StartAnimatedShow();

            OnIntialized();
        }

        private float _titleAlpha;
        private float _alpha;

        /// <summary>
        /// Binds and fades the item in if no fade is running. Nothing happens on an inactive
        /// object, because a coroutine cannot start there. Views hidden by `DisableSmooth` stay
        /// active, so they pass this check.
        /// </summary>
        public void EnableSmooth()
        {
            if (!CanDisableSmooth)
            {
                gameObject.SetActive(true);
                return;
            }

            if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;
            }

            BindInternal();
            if (_runningShowAnimation == null)
            {
                StartAnimatedShow();
            }
        }
        /// <summary>
        /// Hides the item by setting both alphas to zero instead of deactivating it, stops any fade
        /// and unbinds; the object stays active so `EnableSmooth` can show it again.
        /// </summary>
        public void DisableSmooth()
        {
            if (!CanDisableSmooth)
            {
                gameObject.SetActive(false);
                return;
            }

            if (_runningShowAnimation != null)
            {
                StopCoroutine(_runningShowAnimation);
            }

            _runningShowAnimation = null;
            Alpha = 0f;
            TitleAlpha = 0f;
            UnbindInternal();
        }

        protected void OnEnable()
        {
            BindInternal();
        }

        protected void OnDisable()
        {
            // Deactivating the object stops its coroutines, so the reference is cleared here;
            // otherwise `EnableSmooth` would believe a fade is still running and never restart it.
            _runningShowAnimation = null;
            UnbindInternal();
        }

        public virtual void OnCameraZoomed(CameraZoom zoom)
        {
            if (zoom != null)
            {
                ChangeMenuAlpha(zoom.Zoom, zoom.MinZoom, zoom.MaxZoom);
            }
        }

        /// <summary>
        /// Coefficient = (`maxZoom` − `zoom`) / (`maxZoom` − `minZoom`). For example, min 1, max 5
        /// and zoom 2 give 0.75; zoom at min gives 1 and at max gives 0. No clamping is applied.
        /// The call is ignored while fading, because `AnimateShow` reapplies zoom at its end, and
        /// it is also ignored while unbound.
        /// </summary>
        protected void ChangeMenuAlpha(float zoom, float minZoom, float maxZoom)
        {
            if (!NeedChangeAlphaByScale || _runningShowAnimation != null || !_binded)
            {
                return;
            }
            
            _titleAlphaZoomCoef = (maxZoom - zoom) / (maxZoom - minZoom);
            TitleAlpha = _titleAlphaZoomCoef;
        }

        protected virtual void UpdatePositionBySizeOnChange()
        {
        }

        /// <summary>
        /// Moves only `Main` using the standard cell size; unlike `UpdatePosition(pos)` it leaves
        /// the `Holder` offset alone and raises no `PositionUpdated`.
        /// </summary>
        public void ForceUpdatePosition(MapPosStruct pos)
        {
            if (Context != null)
            {
                UpdatePosition(pos, GlobalMapUtils.CellSize);
            }
        }

        /// <summary>
        /// Full update: offsets `Holder` by image size, places `Main` in the cell, then notifies
        /// listeners.
        /// </summary>
        protected void UpdatePosition(MapPosStruct pos)
        {
            ApplyOffset(pos);
            UpdatePosition(pos, GlobalMapUtils.CellSize);
            if (PositionUpdated != null)
            {
                PositionUpdated();
            }
        }

        /// <summary>
        /// Tower variant uses the tower cell size, with no `Holder` offset and no event.
        /// </summary>
        protected void UpdateTowerPosition(MapPosStruct pos)
        {
            UpdatePosition(pos, GlobalMapUtils.MapTowerCellSize);
        }

        /// <summary>
        /// Vertical anchor centres the image height in the cell. For example, cell 100 and height
        /// 60 give an offset of 20, which becomes 80 when the map Y axis is inverted. Horizontal
        /// anchor is half a cell. `Main` is only written when x or y moves by more than 0.001.
        /// </summary>
        protected virtual void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            var height = ImageSize.y;
            var offset = (cellSize - height) * 0.5f;
            if(GlobalMapUtils.Instance.InvertMapAxisY){
                offset = cellSize -  offset;
            }

            var preRealPosition = Main.localPosition;
            var realPosition = GlobalMapUtils.Instance.ConvertToRealPositionVirtual(pos, cellSize, new Vector2(cellSize*0.5f, +offset));
            if (Mathf.Abs(preRealPosition.x - realPosition.x) > 0.001f || Mathf.Abs(preRealPosition.y - realPosition.y) > 0.001f)
            {
                Main.localPosition = realPosition;
            }  
        }

        /// <summary>
        /// Default offset uses the image size truncated to whole units; subclasses may supply other
        /// sizes.
        /// </summary>
        protected virtual void ApplyOffset(MapPosStruct pos)
        {
            SetOffset(pos, (int)ImageSize.x, (int)ImageSize.y);
        }

        /// <summary>
        /// Each axis offset comes from `GlobalMapUtils.GetOffset` for that coordinate and size; the
        /// holder is reassigned only on a change beyond 0.001, and z becomes 0.
        /// </summary>
        protected void SetOffset(MapPosStruct pos, int width, int height)
        {
            var holderPos = Holder.transform.localPosition;
            var offsetX = GlobalMapUtils.GetOffset(pos.X, width);
            var offsetY = GlobalMapUtils.GetOffset(pos.Y, height);
            if (Mathf.Abs(holderPos.x - offsetX) > 0.001f || Mathf.Abs(holderPos.y - offsetY) > 0.001f)
            {
                Holder.transform.localPosition = new Vector3(offsetX, offsetY);
            }
        }

        /// <summary>
        /// Editor helper that previews the offset for random coordinates in 0 to 99.
        /// </summary>
        [ContextMenu("Apply Random offset")]
        public void ApplyRandomOffset()
        {
            var randomX = (int)(UnityEngine.Random.value*100);
            var randomY = (int)(UnityEngine.Random.value*100);
            ApplyOffset(new MapPosStruct(randomX, randomY));
        }

        /// <summary>
        /// A null handler is ignored. Each call adds another click subscription. `DragCamera` is
        /// taken from the controller's scroll view only when a controller exists.
        /// </summary>
        protected void InitClickHandler(DragHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            handler.Clicked += ImageClickHandlerOnClickEvent;

            if (Controller != null)
            {
                handler.DragCamera = Controller.CurrentScrollView.View;
            }
        }

        /// <summary>
        /// Requires `Controller` to be set; passes this object to the current camera zoom through
        /// `SendMessageToRoot` when one exists.
        /// </summary>
        protected void OnIntialized()
        {
            if (Controller.CurrentCameraZoom != null)
            {
                Controller.CurrentCameraZoom.SendMessageToRoot(gameObject, true);
            }
        }

        /// <summary>
        /// Any click on the item hides the map position input.
        /// </summary>
        protected virtual void ImageClickHandlerOnClickEvent()
        {
            ViewModel.Base.AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.Set(false);
        }

        /// <summary>
        /// Calls the subclass `Unbind` only if bound and a context exists; the flag is cleared
        /// either way.
        /// </summary>
        protected void UnbindInternal()
        {
            if (!_binded)
            {
                return;
            }

            if (Context != null)
            {
                Unbind();
            }
            _binded = false;
        }

        /// <summary>
        /// Calls the subclass `Bind` only if not yet bound and a context exists; the flag is set
        /// either way.
        /// </summary>
        protected void BindInternal()
        {
            if (_binded)
            {
                return;
            }

            if (Context != null)
            {
                Bind();
            }
            _binded = true;
        }

        /// <summary>
        /// Applies the current zoom before fading so `_titleAlphaZoomCoef` is current when
        /// `AnimateShow` caps the title. Both alphas start at 0.
        /// </summary>
        private void StartAnimatedShow()
        {
            if (!enabled || !gameObject.activeSelf || !gameObject.activeInHierarchy)
            {
                return;            
            }
            
            if (Controller != null)
            {
                OnCameraZoomed(Controller.CurrentCameraZoom);
            }

            Alpha = 0f;
            TitleAlpha = 0f;
            _runningShowAnimation = AnimateShow();
            StartCoroutine(_runningShowAnimation);
        }

        /// <summary>
        /// Each frame, alpha moves toward 1 by (1 − alpha) × elapsed / duration. With duration 1,
        /// the first frame keeps 0; at elapsed 0.5 with alpha 0.4 it becomes 0.7. The loop stops at
        /// alpha 1 or when the duration is reached, then snaps to full. Zoom is reapplied because
        /// `ChangeMenuAlpha` was ignored during the fade.
        /// </summary>
        private IEnumerator AnimateShow()
        {
            for (float goingTime = 0f, duration = Controller.ItemShowDuration; Alpha < 1f && goingTime < duration; goingTime += Time.deltaTime)
            {
                var alpha = Mathf.Min(1f, Alpha + (1f - Alpha) * goingTime / duration);
                Alpha = alpha;
                TitleAlpha = NeedChangeAlphaByScale ? Mathf.Min(alpha, _titleAlphaZoomCoef) : alpha;
                yield return null;
            }
        
            Alpha = 1f;
            TitleAlpha = NeedChangeAlphaByScale ? Mathf.Min(1f, _titleAlphaZoomCoef) : 1f;
            _runningShowAnimation = null;

            if(Controller != null){
              OnCameraZoomed(Controller.CurrentCameraZoom);
            }
        }
    }

    /// <summary>
    /// Adds a typed context that is kept in step with the untyped base context.
    /// </summary>
    public abstract class GlobalMapItemView<TContext> : GlobalMapItemView where TContext : class, Assets.ViewModel.Base.Common.Contextes.Core.IContext
    {
        public TContext Context { get; private set; }

        /// <summary>
        /// The same reference returns early. Otherwise the view unbinds from the old context,
        /// stores the new one in both properties, refreshes, and binds only while the component is
        /// enabled. Passing null unbinds and leaves the view with no context.
        /// </summary>
        public void SetContext(TContext context)
        {
            if (Context == context)
            {
                return;
            }

            UnbindInternal();
            Context = context;
            base.Context = context;
            UpdateContext();

            if (enabled)
            {
                BindInternal();
            }
        }
    }
}
