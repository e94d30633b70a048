/*
 * Keeps a scrollable map view in step with a dragged camera. It turns the view's pixel rect into
 * cell and tile coordinates, and shows pooled tile and empty-space views inside those rects. Views
 * that leave the rects are hidden and cached for reuse. When ForceUpdateBlockX/Y are set, the
 * position is split into a small local part (_currentPos) plus block counts (VirtualCoordX/Y), so
 * the view itself stays near the origin. Camera drag, move-finished, enable and zoom callbacks
 * drive the chain of updates: RefreshPosition, then SetMapPosition, then UpdateMap, then
 * RefreshMapRect and RefreshMap. UpdateMap is deferred until the view object is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
    public class GlobalMapScrollViewController : MonoBehaviour, ICameraZoomListener
    {
        /// <summary>
        /// Seconds DelayedUpdateMap waits after OnEnable before running the second, full UpdateMap.
        /// </summary>
        private const float DelayTime = 0.1f;
        public DragCamera View;
        public UIWidget Container;
        public GameObject Template;
        public GameObject EmptinessTemplate;
        public CameraZoom CameraZoom;
        public UIWidget ViewBounds;
        /// <summary>
        /// Fraction of the cell rect's width and height added on each side of _currentRect. With
        /// 0.5 and a rect 10 cells wide, dx is 5, so the rect grows to 20 cells. It is also the
        /// drift threshold in ScrollViewOnMoveFinished.
        /// </summary>
        public Vector2 AdditionalRectSpace = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Number of whole tiles added on every side of the tile rect in RefreshMap.
        /// </summary>
        public int AdditionalTileCount = 1;
        /// <summary>
        /// Pixel size of one tile. It sets the grid for _currentTileRect and is passed to each new
        /// tile's Init.
        /// </summary>
        public Vector2 TileSize;
        /// <summary>
        /// GetViewRect moves the rect's lower edge up by this amount and shortens the height by
        /// this plus BottomMenusHeight.
        /// </summary>
        public int TopMenusHeight;
        public int BottomMenusHeight;
        /// <summary>
        /// Chooses the cell size and whether zoom widens the padding of _currentRect.
        /// </summary>
        public CellSizeType CellType;
        /// <summary>
        /// Subtracted in GetViewPosition and added back in the MapPosToScrollViewPos converters, so
        /// the two directions stay inverse.
        /// </summary>
        public Vector2 CustomScrollOfffset;

        /// <summary>
        /// Если не установлено (== -1), то виртуальная карта не работает, и немыслимо
        /// работать с координатами больше, чем глобальные.
        /// </summary>
        public int ForceUpdateBlockX = -1;

        /// <summary>
        ///     Если не установлено (== -1), то виртуальная карта не работает, и немыслимо
        ///     работать с координатами больше, чем глобальные.
        /// </summary>
        public int ForceUpdateBlockY = -1;

        /// <summary>
        /// Awake throws if this list is empty. GetTileIndex picks one sprite index per map
        /// position.
        /// </summary>
        [HideInInspector] public List<Sprite> TileSprites;

        /// <summary>
        /// Объекты, видимые на данный момент
        /// </summary>
        private readonly List<GlobalMapTileView> _showingObjects = new List<GlobalMapTileView>();

        /// <summary>
        /// Объекты, скрытые с данного момента, тем не менее можно выдавать по запросу.
        /// </summary>
        private readonly List<GlobalMapTileView> _cache = new List<GlobalMapTileView>();

        /// <summary>
        /// Empty-space views currently placed, with their pool of hidden views below. They mirror
        /// the tile lists but are keyed by emptiness id rather than tile index.
        /// </summary>
        private readonly List<GlobalMapEmptySpaceView> _showingEmpties = new List<GlobalMapEmptySpaceView>();
        private readonly List<GlobalMapEmptySpaceView> _emptiesCache = new List<GlobalMapEmptySpaceView>(); 
        /// <summary>
        /// Unpadded, non-virtual cell rect recorded at the last drag finish.
        /// ScrollViewOnMoveFinished measures how far the view drifted from it.
        /// </summary>
        private MapRectStruct _lastOnDragFinishPos;
        /// <summary>
        /// Local position inside the current block. CurrentPosition adds the block offsets to it.
        /// </summary>
        private MapPosStruct _currentPos;
        /// <summary>
        /// Padded cell rect including the virtual offset. A change to it triggers an emptiness
        /// refill.
        /// </summary>
        private MapRectStruct _currentRect;
        /// <summary>
        /// Tile-grid rect in TileSize units, padded by AdditionalTileCount. RefreshMap rebuilds
        /// tiles only when this changes or when forced.
        /// </summary>
        private MapRectStruct _currentTileRect;
        private MapRectStruct _visibleRect;
        /// <summary>
        /// Set when UpdateMap is called while the view is inactive. OnViewEnaOnViewEnabled runs the
        /// update once the view is enabled and clears the flag.
        /// </summary>
        private bool _waitViewEnabled;

        #region Virtual Worlds

        public event Action DragStarted;
        public event Action DragFinished;
        public event Action MapRectChanged;
        public event Action PositionChanged;
        public event Action VirtualPositionChanged;
        public MapRectStruct CurrentRect { get { return _currentRect; } }
        public MapRectStruct VisibleRect { get { return _visibleRect; } }
        /// <summary>
        /// Set only in OnCameraZoomed and 0 until then. Together with MaxScale it feeds
        /// ZoomAdditionalRectSpace.
        /// </summary>
        public float CurrentScale { get; private set; }
        public float MaxScale { get; private set; }
        /// <summary>
        /// Number of whole blocks folded out of the position. SetMapPosition adds to it, and the
        /// CurrentPosition setter and OnDisable reset it to 0.
        /// </summary>
        [SerializeField] protected int VirtualCoordX { get; private set; }
        [SerializeField] protected int VirtualCoordY { get; private set; }
        /// <summary>
        /// Block offset in cells, or 0 when blocks are off. For example, ForceUpdateBlockX 100 and
        /// VirtualCoordX 2 give 200.
        /// </summary>
        public int VirtualCoordBlockX { get { return ForceUpdateBlockX == -1 ? 0 : VirtualCoordX * ForceUpdateBlockX; } }
        public int VirtualCoordBlockY { get { return ForceUpdateBlockY == -1 ? 0 : VirtualCoordY * ForceUpdateBlockY; } }
        public MapPosStruct CurrentPosition
        {
            // Absolute position: the local position plus the block offsets.
            get { return new MapPosStruct(_currentPos.X + VirtualCoordBlockX, _currentPos.Y + VirtualCoordBlockY); }
            set
            {
                if (CurrentPosition.Equals(value))
                    return;
                // SetMapPosition adds to the block counts, so they are cleared first to let the
                // absolute value be split from scratch.
                VirtualCoordX = 0;
                VirtualCoordY = 0;
                var changed = SetMapPosition(value);
                // When a block split happened, ForceUpdateMap has already run UpdateMap. Otherwise
                // the view is moved here, but only while the object is active.
                if (!changed)
                    if (gameObject.activeSelf && gameObject.activeInHierarchy)
                        UpdateMap(true);
            }
        }
        #endregion

        private int CellSize
        {
            get { return CellType == CellSizeType.Towers ? GlobalMapUtils.MapTowerCellSize : GlobalMapUtils.CellSize; }
        }

        private float ZoomAdditionalRectSpace
        {
            get
            {
                // Only tower cells widen the padding with zoom. Scale 1.5 with MaxScale 2 adds 0.5
                // to each AdditionalRectSpace component.
                return CellType != CellSizeType.Towers ? 0f : Math.Abs(CurrentScale - MaxScale);
            }
        }

        public enum CellSizeType
        {
            Normal,
            Towers
        }

        private Transform _viewTransform;

        private Transform ViewTransform
        {
            get { return _viewTransform ?? (_viewTransform = View.transform); }
        }

        /// <summary>
        /// Сдвигается ли сейчас скроллвью.
        /// </summary>
        public bool isViewDragMove { get; private set; }

        #region Unity Specific

        protected void Awake()
        {

            if (TileSprites == null || TileSprites.Count == 0) {
                throw new InvalidOperationException("Tile Textures list not inited");
            }
        }

        protected void OnEnable()
        {
            // Handlers here must match the removals in OnDisable one for one, or callbacks would
            // be doubled or leak.
            View.gameObject.SetActive(true);
            View.OnCameraDrag += ScrollViewOnDrag;
            View.OnCameraMoveFinished += ScrollViewOnMoveFinished;
            View.OnCameraDragFinished += ScrollViewOnDragFinished;
            View.OnEnabled += OnViewEnaOnViewEnabled;
            // Splits the blocks that OnDisable folded into the position off again.
            SetMapPosition(_currentPos);
            // The immediate pass skips RefreshMapRect. The delayed one runs with the default true,
            // refreshing the rect and raising MapRectChanged.
            UpdateMap(false);
            StartCoroutine(DelayedUpdateMap());
        }

        protected void OnDisable()
        {
            View.OnCameraDrag -= ScrollViewOnDrag;
            View.OnCameraMoveFinished -= ScrollViewOnMoveFinished;
            View.OnCameraDragFinished -= ScrollViewOnDragFinished;
            View.OnEnabled -= OnViewEnaOnViewEnabled;
            // Virtual blocks are dropped when disabled, folded into the position, so that
            // CurrentPosition still reports the absolute position.
            _currentPos = CurrentPosition;
            VirtualCoordX = 0;
            VirtualCoordY = 0;
        }

        /// <summary>
        /// Runs only while a drag is in progress, from the first drag callback until the camera's
        /// move finishes.
        /// </summary>
        protected void Update()
        {
            if (!isViewDragMove)
                return;
            ScrollViewOnRelativeMove();
        }

        #endregion

        private void UpdateViewBoundsPosition()
        {
            // Re-anchors the panel and then the widget, so ViewBounds' transform reflects the
            // view's current placement. GetViewPosition reads that transform.
            if (ViewBounds.panel)
                ViewBounds.panel.ResetAnchors();
            ViewBounds.ResetAndUpdateAnchors();
        }

        /// <summary>
        /// Произвести обновление всей карты (положения).
        /// </summary>
        [ContextMenu("UpdateMap")]
        public void UpdateMap(bool updateMapRect = true)
        {

            // An inactive view gives no usable bounds. The update is postponed until the view
            // raises OnEnabled.
            if (!View.gameObject.activeInHierarchy)
            {
                _waitViewEnabled = true;
                return;
            }

            UpdateViewBoundsPosition();
            // Stops camera motion so it does not carry the view away from the position set next.
            View.StopMoveCamera();

            //Set new view position
            var pos = MapPosToScrollViewPosReal(_currentPos);
            SetViewPosition(pos);
            UpdateViewBoundsPosition();
            if (updateMapRect)
                RefreshMapRect(true);
            // Without force, tiles are rebuilt only if the tile rect differs from the previous
            // one.
            RefreshMap();
        }

        /// <summary>
        /// Перестраивает координаты тайлов и эмптиз.
        /// </summary>
        public void RefreshVisibleRectForced()
        {
            RefreshMapRect(false);
        }

        #region Event Handlers

        /// <summary>
        /// Runs the postponed UpdateMap once. Without a pending request, enabling the view does
        /// nothing here.
        /// </summary>
        private void OnViewEnaOnViewEnabled()
        {
            if (!_waitViewEnabled)
                return;
            UpdateMap(true);
            _waitViewEnabled = false;
        }

        /// <summary>
        ///     Обновить карту (создает тайлы и картинки из-за слишком большого сдвига)
        ///     <param name="force">Обновить не смотря ни на что. Возможно, придется пересоздать все.</param>
        /// </summary>
        private void RefreshMap(bool force = false)
        {
            // Tile rect uses the non-virtual FillRect, so tiles live in local coordinates. With
            // xMin -300, xMax 500 and TileSize 256, X1 is -2 and X2 is 2, which become -3 and 3
            // after one extra tile per side.
            var pr = GetViewRect();

            var oldPos = _currentTileRect;
            FillRect(ref _currentTileRect, pr, TileSize);
            _currentTileRect.X1 -= AdditionalTileCount;
            _currentTileRect.X2 += AdditionalTileCount;
            _currentTileRect.Y1 -= AdditionalTileCount;
            _currentTileRect.Y2 += AdditionalTileCount;
            if (!force && oldPos.Equals(_currentTileRect))
            {
                return;
            }
            FillTileRect(_currentTileRect, force);
        }
        #endregion

        #region ICameraZoomListener

        public void OnCameraZoomed(CameraZoom zoom)
        {
            // Zoom events from any other CameraZoom are ignored.
            if (CameraZoom != zoom)
                return;
            CurrentScale = zoom.Zoom;
            MaxScale = zoom.MaxZoom;
            // Passes false, so zooming refreshes the rects without raising MapRectChanged.
            RefreshMapRect(false);
            RefreshMap();
        }

        #endregion

        #region DragCamera event handlers
        private void ScrollViewOnDrag()
        {
            // Only the first drag callback of a gesture starts the work below, so DragStarted
            // fires once per drag.
            if (isViewDragMove)
                return;
            // Started by name so the string-based StopCoroutine here and in
            // ScrollViewOnMoveFinished can cancel it. Stopping first prevents two loops running at
            // once.
            StopCoroutine("RefreshMapRectCoroutine");
            StartCoroutine("RefreshMapRectCoroutine");
            if (DragStarted != null)
                DragStarted();
            ///перестраховка
            isViewDragMove = true;
        }

        private void ScrollViewOnMoveFinished()
        {
            StopCoroutine("RefreshMapRectCoroutine");
            isViewDragMove = false;

            // Same unpadded, non-virtual grid as _lastOnDragFinishPos, so the two rects are
            // comparable.
            var pr = new MapRectStruct();
            FillRect(ref pr, GetViewRect(), new Vector2(CellSize, CellSize));
            var ods = ZoomAdditionalRectSpace;
            var mds = AdditionalRectSpace + new Vector2(ods, ods);
            // Drift since the last drag finish, as a fraction of the rect size. For example, X1
            // moving from 0 to 15 on a rect 20 wide gives -0.75.
            var dxy = new Vector2((float)(_lastOnDragFinishPos.X1 - pr.X1) / pr.Width, (float)(_lastOnDragFinishPos.Y1 - pr.Y1) / pr.Height);
            // A drift beyond the padding on either axis means the view left the padded area, so a
            // full refresh raises MapRectChanged. For example, 0.75 exceeds 0.5 for normal cells.
            var needFull = Mathf.Abs(dxy.x) > mds.x
                || Mathf.Abs(dxy.y) > mds.y;
            RefreshMapRect(needFull);
        }

        private void ScrollViewOnDragFinished()
        {
            RefreshMapRect(true);
            // The unpadded view rect, stored as the reference point for measuring the next drag
            // in ScrollViewOnMoveFinished.
            FillRect(ref _lastOnDragFinishPos, GetViewRect(), new Vector2(CellSize, CellSize));
            if (DragFinished != null)
                DragFinished();
        }

        private void ScrollViewOnRelativeMove()
        {
            // RefreshPosition may fold the position into a new block. ForceUpdateMap then moves
            // the view before the tile refresh below.
            RefreshPosition();
            RefreshMap();
            SetViewPosition(ViewTransform.localPosition);
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Splits each axis into whole blocks and a remainder using truncating division. For
        /// example, block 100 and X 250 add 2 to VirtualCoordX and leave 50; X -250 adds -2 and
        /// leaves -50. A value of exactly ±100 stays local because the test is strict. It returns
        /// true after ForceUpdateMap has run.
        /// </summary>
        protected bool SetMapPosition(MapPosStruct pos)
        {
            var x = pos.X;
            var y = pos.Y;
            var virtualChanged = false;
            // When ForceUpdateBlockX is -1, the Abs test always passes, so the second condition
            // alone keeps blocks off.
            if (Math.Abs(pos.X) > ForceUpdateBlockX && ForceUpdateBlockX != -1)
            {
                VirtualCoordX += pos.X / ForceUpdateBlockX;
                x = pos.X % ForceUpdateBlockX;
                virtualChanged = true;
            }
            if (Math.Abs(pos.Y) > ForceUpdateBlockY && ForceUpdateBlockY != -1)
            {
                VirtualCoordY += pos.Y / ForceUpdateBlockY;
                y = pos.Y % ForceUpdateBlockY;
                virtualChanged = true;
            }
            var realpos = new MapPosStruct(x, y);
            _currentPos = realpos;
            if (virtualChanged)
            {
                ForceUpdateMap();
            }
            return virtualChanged;
        }

        /// <summary>
        ///     Установить положение основного объекта.
        /// </summary>
        /// <param name="pos"> получаемый объект</param>
        protected void SetViewPosition(Vector3 pos)
        {
            ViewTransform.localPosition = pos;
        }

        #endregion

        #region Private Methods


        private void RefreshPosition()
        {
            var pos = GetViewPosition();
            // Converts the view position to a cell index after removing half a cell. The int cast
            // truncates toward zero: with CellSize 100, x 350 gives 3, but x 20 gives -0.3, which
            // becomes 0.
            var newPos = new MapPosStruct((int)((pos.x - CellSize * 0.5f) / CellSize), (int)((pos.y - CellSize * 0.5f) / CellSize));
            if (newPos.Equals(_currentPos))
                return;
            // Called with a local position, so any overflow is added to the existing block counts.
            SetMapPosition(newPos);
            if (PositionChanged != null)
                PositionChanged();
        }

        private void RefreshMapRect(bool force)
        {
            var winRect = GetViewRect();
            var ods = ZoomAdditionalRectSpace;
            // The padded rect carries the virtual offset, so CurrentRect and VisibleRect are
            // absolute cell coordinates.
            var changed = FillRect(ref _currentRect, winRect, new Vector2(CellSize, CellSize),
                AdditionalRectSpace + new Vector2(ods, ods));
            //normal tile calculations
            FillRectVirtual(ref _visibleRect, winRect, new Vector2(CellSize, CellSize));
            // Empty spaces are refilled only when the padded rect actually moved and a template
            // exists. They cover the visible rect grown by EmptySpaceSize.
            if (changed && EmptinessTemplate != null)
            {
                FillEmptinessRect(MapRectStruct.AddArea(_visibleRect, GlobalMapUtils.EmptySpaceSize));
            }
            // Only forced refreshes notify listeners. Zoom and the periodic coroutine pass false.
            if (force && MapRectChanged != null)
                MapRectChanged();
        }

        /// <summary>
        /// Keeps the cell rects current once per second during a drag without raising
        /// MapRectChanged. It loops until stopped by name.
        /// </summary>
        private IEnumerator RefreshMapRectCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                RefreshMapRect(false);
            }
            // ReSharper disable once FunctionNeverReturns
        }

        private void FillTileRect(MapRectStruct rect, bool force = false)
        {
            // Forced mode hides and caches every shown tile and then places all cells. Otherwise
            // it evicts only tiles outside the rect and fills cells that have no tile.
            if (force)
                for (var i = 0; i < _showingObjects.Count; i++)
                {
                    _cache.Add(_showingObjects[i]);
                    _showingObjects[i].gameObject.SetActive(false);
                }
            else
                ClearOutside(rect);
            if (force)
                _showingObjects.Clear();

            int cx = 0, cy = 0;
            // Walks the rect row by row. For a rect 3 wide and 2 high, it visits (X1,Y1),
            // (X1+1,Y1), (X1+2,Y1), (X1,Y1+1), and so on.
            for (var i = 0; i < rect.Width * rect.Height; i++)
            {
                var pos = new MapPosStruct(cx + rect.X1, cy + rect.Y1);
                // FindTileAtPos is a linear scan, so a non-forced fill costs roughly cells times
                // shown tiles.
                if (force || (FindTileAtPos(pos) == null))
                {
                    PositionObj(pos);
                }
                if (cx == rect.Width - 1)
                {
                    cx = 0;
                    cy++;
                }
                else cx++;
            }
        }

        private void ClearOutside(MapRectStruct rect)
        {
            for (var i = 0; i < _showingObjects.Count;)
            {
                var tile = _showingObjects[i];
                var pos = tile.CurrentMapPos;
                // Each tile occupies a single cell, so it is kept only when that whole 1x1 rect
                // lies inside.
                var cs = new MapRectStruct { X1 = pos.X, Y1 = pos.Y, X2 = pos.X + 1, Y2 = pos.Y + 1 };
                if (!rect.Contains(cs))
                {
                    _cache.Add(tile);
                    tile.gameObject.SetActive(false);
                    // RemoveAt shifts later items down, so the index advances only when the tile
                    // is kept.
                    _showingObjects.RemoveAt(i);
                }
                else
                    i++;
            }
        }

        private void FillEmptinessRect(MapRectStruct tileRect)
        {
            ClearEmptiesOutside(tileRect);
            var trueRect = new MapRectStruct();

            // C# remainder keeps the sign, so negative values are shifted up. For example, X1 -5
            // gives partialX -5 and trueRect.X1 MapBlockSize-5, which lies in [0, MapBlockSize).
            var partialX = tileRect.X1 % GlobalMapUtils.MapBlockSize;
            var partialY = tileRect.Y1 % GlobalMapUtils.MapBlockSize;
            trueRect.X1 = partialX < 0 ? GlobalMapUtils.MapBlockSize + partialX : partialX;
            trueRect.Y1 = partialY < 0 ? GlobalMapUtils.MapBlockSize + partialY : partialY;
            trueRect.X2 = trueRect.X1 + tileRect.Width;
            trueRect.Y2 = trueRect.Y1 + tileRect.Height;

            // The block-aligned distance between the real rect and its normalized copy. It is
            // added back when placing views, e.g. -MapBlockSize for X1 -5.
            var useWidth = tileRect.X1 - trueRect.X1;
            var useHeight = tileRect.Y1 - trueRect.Y1;

            var stepX = 0;
            for (var xx = trueRect.X1; xx < trueRect.X2;)
            {
                var stepY = 0;
                // Moves in chunks that end at the next multiple of 30 or at the rect edge. A
                // non-positive step could not advance, so the loop stops.
                stepX = GetEmptinessStep(xx, trueRect.X2);
                if (stepX <= 0)
                    break;
                for (var yy = trueRect.Y1; yy < trueRect.Y2;)
                {
                    stepY = GetEmptinessStep(yy, trueRect.Y2);
                    if (stepY <= 0)
                        break;
                    // The chunk's coordinates within a block, used to test which entries of
                    // EmptinessPositions fall inside it.
                    var innerTile = new MapRectStruct
                    {
                        X1 = xx % GlobalMapUtils.MapBlockSize,
                        Y1 = yy % GlobalMapUtils.MapBlockSize
                    };
                    innerTile.X2 = innerTile.X1 + stepX;
                    innerTile.Y2 = innerTile.Y1 + stepY;

                    for (var i = 0; i < GlobalMapUtils.EmptinessPositions.Length; i++)
                    {
                        var emptyPos = GlobalMapUtils.EmptinessPositions[i];
                        if (!innerTile.Contains(emptyPos))
                            continue;
                        // Rebuilds real map coordinates: the chunk's block origin (xx -
                        // innerTile.X1) plus the entry's offset, shifted back by useWidth.
                        var truePos = new MapPosStruct(useWidth + xx - innerTile.X1 + emptyPos.X,
                            useHeight + yy - innerTile.Y1 + emptyPos.Y);

                        // Skips positions that already have a shown view, so repeated fills do not
                        // duplicate empties.
                        var created = _showingEmpties.Find(v => truePos.Equals(v.CurrentPosition));
                        if (created == null)
                            AddEmptiness(truePos, GlobalMapUtils.GetEmptinessId(i));
                    }

                    yy += stepY;
                }
                xx += stepX;
            }
        }

        private static int GetEmptinessStep(int x, int maxX)
        {
            // Distance from x to the next multiple of 30, capped at maxX. For example, x 45 with
            // maxX 100 gives 60-45=15, and x 90 with maxX 100 gives 10.
            return Mathf.Min(30 * (1 + x / 30), maxX) - x;
        }

        private void AddEmptiness(MapPosStruct pos, int id)
        {
            GlobalMapEmptySpaceView view;
            // Reuses the most recently cached view with the same id. Views are never
            // re-initialised to another id, so the id must match.
            var cachedIndex = _emptiesCache.FindLastIndex(v => { return v.EmptinessId == id; });
            if (cachedIndex == -1)
            {
                // No cached match, so a new view is created under Container and initialised once
                // with its id.
                var go = NGUITools.AddChild(Container.gameObject, EmptinessTemplate);
                view = go.GetComponent<GlobalMapEmptySpaceView>();
                view.Init(id);
            }
            else
            {
                view = _emptiesCache[cachedIndex];
                _emptiesCache.RemoveAt(cachedIndex);
            }
            view.gameObject.SetActive(true);
            view.SetPosition(pos);
            _showingEmpties.Add(view);
        }

        private void ClearEmptiesOutside(MapRectStruct rect)
        {
            var half = GlobalMapUtils.EmptySpaceSize / 2;
            // Splits the square's size around the position. Size 5 gives half 2 and otherHalf 3,
            // spanning pos-2 to pos+3.
            var otherHalf = GlobalMapUtils.EmptySpaceSize / 2 + GlobalMapUtils.EmptySpaceSize % 2;
            for (var i = 0; i < _showingEmpties.Count;)
            {
                var view = _showingEmpties[i];
                var pos = view.CurrentPosition;
                var cs = new MapRectStruct { X1 = pos.X - half, X2 = pos.X + otherHalf, Y1 = pos.Y - half, Y2 = pos.Y + otherHalf };
                // Uses Intersects rather than Contains, so a partly visible empty stays shown.
                if (!rect.Intersects(cs))
                {
                    _emptiesCache.Add(view);
                    view.gameObject.SetActive(false);
                    _showingEmpties.RemoveAt(i);
                }
                else i++;
            }
        }

        #region Инстанцирование объектов

        private GlobalMapTileView FindTileAtPos(MapPosStruct pos)
        {
            return _showingObjects.FirstOrDefault(tile => tile.CurrentMapPos.Equals(pos));
        }

        private int GetTileIndex(MapPosStruct pos)
        {

            if (TileSprites == null || TileSprites.Count == 0) {
                throw new InvalidOperationException("Tile Textures are not inited!");
            }

            var len = TileSprites.Count;
            // With a single sprite, index 0 is returned directly and no random pick is made.
            if (len <= 1)
                return 0;
            return GlobalMapUtils.GetRandomTileIndex(pos, len);
        }

        private void PositionObj(MapPosStruct pos)
        {
            var view = GetFreeTile(GetTileIndex(pos));
            view.Set(pos);
        }

        private GlobalMapTileView GetFreeTile(int tileIndex)
        {
            if (tileIndex < 0 || tileIndex >= TileSprites.Count) {
                throw new InvalidOperationException("Wrong tile index counted");
            }

            // Cached tiles were initialised with a fixed sprite, so only a cached tile with the
            // same index can be reused.
            var tile = GetFreeFromCache(tileIndex);
            if (tile == null)
            {
                var go = Instantiate(Template);
                if (go == null)
                    return null;
                tile = go.GetComponent<GlobalMapTileView>();
                if (tile == null)
                    return null;
                // New tiles are parented to Container and keep this sprite and index for their
                // whole life in the pool.
                tile.Init(Container.transform, TileSprites[tileIndex], tileIndex, TileSize);
            }
            else
                tile.gameObject.SetActive(true);
            // Both new and reused tiles enter the shown list. The caller then positions the tile
            // through Set.
            _showingObjects.Add(tile);
            return tile;
        }

        private GlobalMapTileView GetFreeFromCache(int tileIndex)
        {
            var index = _cache.FindIndex(t => t.TileIndex == tileIndex);
            if (index == -1)
                return null;
            var tile = _cache[index];
            _cache.RemoveAt(index);
            return tile;
        }
        #endregion

        /// <summary>
        /// Runs after a block split. UpdateMap moves the view to the new local position and raises
        /// MapRectChanged. The forced RefreshMap rebuilds every tile, because each local tile
        /// coordinate has shifted.
        /// </summary>
        private void ForceUpdateMap()
        {
            //Update map positions
            UpdateMap();
            //update map
            RefreshMap(true);
            if (VirtualPositionChanged != null)
                VirtualPositionChanged();
        }

        #endregion

        #region Return Pos Methods
        public Vector3 GetViewPosition()
        {
            var position = ViewBounds.transform.position;
            // Puts ViewBounds' world position into the parent's local space, minus
            // CustomScrollOfffset. The Y axis is flipped when the map inverts it.
            var posX = (base.transform.parent.InverseTransformPoint(position) - (Vector3)CustomScrollOfffset);
            if (SingletonBehavior<GlobalMapUtils>.Instance.InvertMapAxisY)
                posX.y = -posX.y;
            return posX;
        }

        public Rect GetViewRect()
        {
            var curPosition = GetViewPosition();
            // Only the view's x scale is used, for both axes.
            var sizeAll = new Vector2(ViewBounds.width, ViewBounds.height) * ViewTransform.localScale.x;
            // Centered on the view position with the menus cut out. For example, position (0,0),
            // bounds 1000x800, scale 1, top 100 and bottom 50 give x -500..500 and y -300..350.
            var rect = new Rect(curPosition.x - sizeAll.x / 2f, curPosition.y - sizeAll.y / 2f + TopMenusHeight, sizeAll.x,
                sizeAll.y - TopMenusHeight - BottomMenusHeight);
            return rect;
        }

        /// <summary>
        /// Fills the virtual cell rect, then grows each side by a fraction of its size. It returns
        /// whether any edge differs from the rect's previous contents.
        /// </summary>
        private bool FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize, Vector2 additionalScreenMultiplier)
        {
            var oldX1 = rect.X1;
            var oldX2 = rect.X2;
            var oldY1 = rect.Y1;
            var oldY2 = rect.Y2;
            FillRectVirtual(ref rect, pixelRect, cellSize);
            if (additionalScreenMultiplier.x > 0f || additionalScreenMultiplier.y > 0f)
            {
                var dx = (int)(rect.Width * additionalScreenMultiplier.x);
                var dy = (int)(rect.Height * additionalScreenMultiplier.y);
                rect.X1 -= dx;
                rect.Y1 -= dy;
                rect.X2 += dx;
                rect.Y2 += dy;
            }
            return rect.X1 != oldX1 || rect.X2 != oldX2 || rect.Y1 != oldY1 || rect.Y2 != oldY2;
        }

        private static void FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize)
        {
            // Floor on the minimum and ceiling on the maximum include partly visible cells. With
            // cell 100, xMin -150 gives -2 and xMax 250 gives 3.
            rect.X1 = (int)Math.Floor(pixelRect.xMin / cellSize.x);
            rect.Y1 = (int)Math.Floor(pixelRect.yMin / cellSize.y);
            rect.X2 = (int)Math.Ceiling(pixelRect.xMax / cellSize.x);
            rect.Y2 = (int)Math.Ceiling(pixelRect.yMax / cellSize.y);
        }

        /// <summary>
        /// Same rounding as the static FillRect, but the block offset is added before rounding,
        /// giving absolute coordinates.
        /// </summary>
        private void FillRectVirtual(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize)
        {
            rect.X1 = (int)Math.Floor(pixelRect.xMin / cellSize.x + VirtualCoordBlockX);
            rect.Y1 = (int)Math.Floor(pixelRect.yMin / cellSize.y + VirtualCoordBlockY);
            rect.X2 = (int)Math.Ceiling(pixelRect.xMax / cellSize.x + VirtualCoordBlockX);
            rect.Y2 = (int)Math.Ceiling(pixelRect.yMax / cellSize.y + VirtualCoordBlockY);
        }
        #endregion

        #region Different updates

        private IEnumerator DelayedUpdateMap()
        {
            yield return new WaitForSeconds(DelayTime);
            UpdateMap();
        }
        #endregion

        #region MapPos converters

        public Vector3 MapPosToRealPosVirtual(MapPosStruct position)
        {
            // Passes a half-cell offset so the result points at the cell's center.
            return
                SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionVirtual(position, CellSize,
                    new Vector2(CellSize * 0.5f, CellSize * 0.5f));
        }

        public Vector3 MapPosToRealPosReal(MapPosStruct position)
        {
            return
                SingletonBehavior<GlobalMapUtils>.Instance.ConvertToRealPositionReal(position, CellSize,
                    new Vector2(CellSize * 0.5f, CellSize * 0.5f));
        }

        public Vector3 MapPosToScrollViewPosVirtual(MapPosStruct position)
        {
            // Adds back the offset that GetViewPosition removes.
            var pos = MapPosToRealPosVirtual(position) + (Vector3)CustomScrollOfffset;
            if (View.Camera.orthographic)
                return pos;
            // With a perspective camera, the offset between the View and ViewBounds transforms is
            // added in the parent's space. Its z is dropped so depth stays unchanged.
            var viewOffset = transform.parent.transform.InverseTransformVector(ViewTransform.transform.position - ViewBounds.transform.position);
            viewOffset.z = 0;
            return pos + viewOffset;
        }

        public Vector3 MapPosToScrollViewPosReal(MapPosStruct position)
        {
            // Same as the virtual variant but built on the real-position conversion. UpdateMap
            // uses this one to place the view from the local position.
            var pos = MapPosToRealPosReal(position) + (Vector3)CustomScrollOfffset;
            if (View.Camera.orthographic)
                return pos;
            var viewOffset = transform.parent.transform.InverseTransformVector(ViewTransform.transform.position - ViewBounds.transform.position);
            viewOffset.z = 0;
            return pos + viewOffset;
        }

        #endregion
    }
}
