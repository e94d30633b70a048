/*
 * Drives the global map's scrolling view and keeps pooled background tiles and decorative
 * empty-space objects laid out around what the camera shows. It turns the camera's view rectangle
 * into map cell rectangles and reports drags, position changes and map-rect changes through
 * events. Camera drag callbacks set isViewDragMove, after which Update refreshes the current cell
 * and tiles every frame. Meanwhile a one-second coroutine and the drag and move-finished handlers
 * recompute the padded map rect. Tiles use TileSize units and map rects use CellSize units, both
 * derived from GetViewRect, and hidden objects go to caches that are reused before anything new is
 * instantiated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map
{
    using Mathf = UnityEngine.Mathf;

    public class GlobalMapScrollViewController : MonoBehaviour, ICameraZoomListener
    {
        /// <summary>
        /// Seconds OnEnable waits before the second, full UpdateMap.
        /// </summary>
        private const float DelayTime = 0.1f;

        public DragCamera View;
        public UIWidget Container;
        public GameObject Template;
        public GameObject EmptinessTemplate;
        public CameraZoom CameraZoom;
        public UIWidget ViewBounds;
        public Vector2 TileSize;
        public int TopMenusHeight;
        public int BottomMenusHeight;
        public CellSizeType CellType;

        /// <summary>
        /// Padding added to each side of the map rect, as a fraction of the visible rect's width
        /// and height.
        /// </summary>
        public Vector2 AdditionalRectSpace = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Extra tiles laid out on each side of the visible tile rect.
        /// </summary>
        public int AdditionalTileCount = 1;
        public Vector2 CustomScrollOfffset;

        /// <summary>
        /// Must be filled before Awake, which throws otherwise; a tile's TileIndex selects its
        /// sprite from this list.
        /// </summary>
        [HideInInspector]
        public List<Sprite> TileSprites;

        /// <summary>
        /// Active tiles and deactivated tiles kept for reuse; each tile sits in one of the two
        /// lists at a time.
        /// </summary>
        private readonly List<GlobalMapTileView> _showingObjects = new List<GlobalMapTileView>();
        private readonly List<GlobalMapTileView> _cache = new List<GlobalMapTileView>();
        /// <summary>
        /// The same active/cached split for empty-space objects.
        /// </summary>
        private readonly List<GlobalMapEmptySpaceView> _showingEmpties = new List<GlobalMapEmptySpaceView>();
        private readonly List<GlobalMapEmptySpaceView> _emptiesCache = new List<GlobalMapEmptySpaceView>();

        private MapRectStruct _lastOnDragFinishPos;
        private MapPosStruct _currentPos;

        /// <summary>
        /// Visible rect in cell units, padded by AdditionalRectSpace plus the zoom padding used for
        /// towers.
        /// </summary>
        private MapRectStruct _currentRect;

        /// <summary>
        /// Tile rect from the last layout, in TileSize units with the AdditionalTileCount margin;
        /// it is compared to skip unchanged refreshes.
        /// </summary>
        private MapRectStruct _currentTileRect;

        /// <summary>
        /// Visible rect in cell units, without padding.
        /// </summary>
        private MapRectStruct _visibleRect;
        private Transform _viewTransform;

        public event Action DragStarted;
        public event Action DragFinished;

        public event Action MapRectChanged;
        public event Action PositionChanged;

        public MapRectStruct CurrentRect
        {
            get { return _currentRect; }
        }

        public MapRectStruct VisibleRect
        {
            get { return _visibleRect; }
        }

        public float CurrentScale { get; private set; }
        public float MaxScale { get; private set; }

        public MapPosStruct CurrentPosition
        {
            get { return _currentPos; }
            set
            {
                // An equal position is ignored. While the object is inactive the value is only
                // stored, and the next OnEnable applies it.
                if (_currentPos.Equals(value)) return;
                _currentPos = value;
                if(gameObject.activeSelf && gameObject.activeInHierarchy)UpdateMap();
            }
        }

        private int CellSize { get { return CellType == CellSizeType.Normal ? GlobalMapUtils.CellSize : GlobalMapUtils.MapTowerCellSize; } }
        /// <summary>
        /// For towers, padding grows with the distance between the current and maximum zoom: scale
        /// 0.6 against a maximum of 1 adds 0.4 to each AdditionalRectSpace component. Normal cells
        /// get no zoom padding.
        /// </summary>
        private float ZoomAdditionalRectSpace { get { return CellType == CellSizeType.Towers ? System.Math.Abs(CurrentScale - MaxScale) : 0f; } }
        private Transform ViewTransform { get { return _viewTransform ?? (_viewTransform = View.transform); } }

        #region Unity stuff
        protected void Awake()
        {   
            if (TileSprites == null || TileSprites.Count == 0)
            {
                throw new InvalidOperationException("Tile Textures list not inited");
            }
        }


        protected void OnEnable()
        {
            View.OnCameraDrag += ScrollViewOnDrag;
            View.OnCameraMoveFinished += ScrollViewOnMoveFinished;
            View.OnCameraDragFinished += ScrollViewOnDragFinished;
            // Places the camera and lays out tiles without recomputing the map rect; the coroutine
            // repeats the update in full after DelayTime, which also raises MapRectChanged.
            UpdateMap(false);
            StartCoroutine(DelayedUpdateMap());
        }

        protected void OnDisable()
        {
            View.OnCameraDrag -= ScrollViewOnDrag;
            View.OnCameraMoveFinished -= ScrollViewOnMoveFinished;
            View.OnCameraDragFinished -= ScrollViewOnDragFinished;
        }

        protected void Update()
        {
            // During a drag the current cell and the tiles follow the camera every frame.
            if (isViewDragMove)
            {
                ScrollViewOnRelativeMove();
            }
        }

        [ContextMenu("UpdateMap")]
        public void UpdateMap(bool updateMapRect = true)
        {
            // The bounds are re-anchored before the camera move, since MapPosToScrollViewPosition
            // may read their position, and again afterwards, since the rect refreshes below read
            // them.
            ViewBounds.ResetAndUpdateAnchors();
            View.StopMoveCamera();
            ViewTransform.localPosition = MapPosToScrollViewPosition(_currentPos);
            ViewBounds.ResetAndUpdateAnchors();
            if (updateMapRect)
            {
                RefreshMapRect(true);
            }
            RefreshMap();
        }

        private void RefreshMap()
        {
            // The view rect is cut into TileSize cells and widened by AdditionalTileCount on every
            // side, so with a margin of 1 a tile rect spanning X1 = 2 to X2 = 6 becomes 1 to 7. If
            // the result is unchanged, the layout is skipped.
            var viewRect = GetViewRect();
            var prev = _currentTileRect;
            FillRect(ref _currentTileRect, viewRect, TileSize);
            _currentTileRect.X1 -= AdditionalTileCount;
            _currentTileRect.X2 += AdditionalTileCount;
            _currentTileRect.Y1 -= AdditionalTileCount;
            _currentTileRect.Y2 += AdditionalTileCount;
            if (prev.Equals(_currentTileRect)) return;
            FillTileRect(_currentTileRect);
        }        
        
        #endregion

        public void OnCameraZoomed(CameraZoom zoom)
        {
            // Only the zoom assigned to this controller counts. The new scale feeds
            // ZoomAdditionalRectSpace, and the rect is refreshed without raising MapRectChanged.
            if (CameraZoom != zoom) return;
            CurrentScale = zoom.Zoom;
            MaxScale = zoom.MaxZoom;
            RefreshMapRect(false);
            RefreshMap();
        }

        #region ScrollViewEvetns

        private void ScrollViewOnDrag()
        {
            // Only the first drag callback of a gesture gets past this check;
            // ScrollViewOnMoveFinished clears the flag. The periodic refresh is stopped and
            // started by name, so only one instance of it runs.
            if (isViewDragMove) return;
            StopCoroutine("RefreshMapRectCoroutine");
            StartCoroutine("RefreshMapRectCoroutine");
            if (DragStarted != null)
                DragStarted();
            isViewDragMove = true;
        }

        private void ScrollViewOnMoveFinished()
        {
            // Ends per-frame tracking, then measures how far the visible rect's origin moved since
            // the last drag finish, as a fraction of the rect's size. For example, width 10 with
            // last X1 = 0 and now X1 = 7 gives -0.7, which exceeds a padding of 0.5, so
            // MapRectChanged is raised.
            StopCoroutine("RefreshMapRectCoroutine");
            isViewDragMove = false;
            var movePos = new MapRectStruct();
            FillRect(ref movePos, GetViewRect(), new Vector2(CellSize, CellSize));
            var additionalSpace = ZoomAdditionalRectSpace;
            var additionalRectSpace = AdditionalRectSpace + new Vector2(additionalSpace, additionalSpace);
            var posDifMultiplier = new Vector2((_lastOnDragFinishPos.X1 - movePos.X1) / (float)movePos.Width, (_lastOnDragFinishPos.Y1 - movePos.Y1) / (float)movePos.Height);
            var outsideOfRect = Mathf.Abs(posDifMultiplier.x) > additionalRectSpace.x || Mathf.Abs(posDifMultiplier.y) > additionalRectSpace.y;
            RefreshMapRect(outsideOfRect);
        }

        /// <summary>
        /// Set on drag start and cleared when camera motion finishes; Update reads it.
        /// </summary>
        public bool isViewDragMove { get; private set; }

        private void ScrollViewOnDragFinished()
        {
            // A finished drag always raises MapRectChanged.
            RefreshMapRect(true);
            // Stores the visible rect; the next move is measured from its origin.
            _lastOnDragFinishPos = _visibleRect;
            if (DragFinished != null)
                DragFinished();
        }

        #endregion ScrollViewEvents

        private void ScrollViewOnRelativeMove()
        {
            RefreshPosition();
            RefreshMap();
        }

        #region MapLocationMeasureFunctionality

        private void RefreshPosition()
        {
            var viewPos = GetViewPosition();           
            // The view centre is shifted back half a cell before dividing, and the cast truncates:
            // with cell 100, x = 260 gives (260 - 50) / 100 = 2.1, so cell 2. Unlike the
            // CurrentPosition setter, this does not move the camera.
            var pos = new MapPosStruct((int)((viewPos.x - CellSize * .5f) / CellSize), (int)((viewPos.y - CellSize * .5f) / CellSize));
            if (pos.Equals(_currentPos)) return;
            _currentPos = pos;
            if (PositionChanged != null)
                PositionChanged();
        }

        private void RefreshMapRect(bool force)
        {
            // The padded rect goes to _currentRect and reports whether it changed, while the bare
            // rect goes to _visibleRect. Empties are rebuilt only when the padded rect changes,
            // over the area MapRectStruct.AddArea builds from the visible rect and EmptySpaceSize.
            var rect = GetViewRect();
            var additionalSpace = ZoomAdditionalRectSpace;
            bool changed = FillRect(ref _currentRect, rect, new Vector2(CellSize, CellSize), AdditionalRectSpace + new Vector2(additionalSpace, additionalSpace));
            FillRect(ref _visibleRect, rect, new Vector2(CellSize, CellSize));
            if (changed && EmptinessTemplate != null)
            {
                FillEmptinessRect(MapRectStruct.AddArea(_visibleRect, GlobalMapUtils.EmptySpaceSize));
            }
            // Listeners hear about the new rect only on forced refreshes.
            if (force && MapRectChanged != null) MapRectChanged();
        }

        private IEnumerator RefreshMapRectCoroutine()
        {
            // Runs during a drag, refreshing the rect once a second without raising
            // MapRectChanged, until it is stopped by name.
            while (true)
            {
                yield return new WaitForSeconds(1f);
                RefreshMapRect(false);
            }
        }

        #endregion MapLocationMeasureFunctionality

        private void FillTileRect(MapRectStruct rect)
        {
            // Tiles outside the new rect are released first, then cells are walked row by row. x
            // counts up to Width - 1, then wraps to 0 while y advances, so a 3-wide rect visits
            // (0,0), (1,0), (2,0), (0,1) and so on, offset by X1 and Y1. Only cells that have no
            // tile get one.
            ClearOutside(rect);
            var x = 0;
            var y = 0;
            for (int i = 0, limit = rect.Width * rect.Height; i < limit; i++)
            {
                var pos = new MapPosStruct(x + rect.X1, y + rect.Y1);
                var tile = FindTileAtPos(pos);
                if (tile == null)
                {
                    PositionObj(pos);
                }
                if (x == rect.Width - 1)
                {
                    x = 0;
                    y++;
                }
                else x++;
            }
        }

        #region ObjectPoolingFunctionality
        /// <summary>
        /// A tile stays only if its whole 1x1 cell lies in rect; other tiles are deactivated and
        /// cached. The index advances only when a tile stays, because RemoveAt shifts the next tile
        /// into the current slot.
        /// </summary>
        private void ClearOutside(MapRectStruct rect)
        {
            for (int i = 0; i < _showingObjects.Count; )
			{
                var obj = _showingObjects[i];
                var pos = obj.CurrentMapPos;
			    var objRect = new MapRectStruct
			    {
			        X1 = pos.X, Y1 = pos.Y, X2 = pos.X + 1, Y2 = pos.Y + 1,
			    };
                if (!rect.Contains(objRect))
                {
                    _cache.Add(obj);
                    obj.gameObject.SetActive(false);
                    _showingObjects.RemoveAt(i);
                }
                else
                {
                    i++;
                }
			}
        }

        private void FillEmptinessRect(MapRectStruct tileRect)
        {         
            // The emptiness layout repeats every MapBlockSize cells. The rect's origin is reduced
            // into block-local coordinates with negative remainders corrected, so with block size
            // B, X1 = -7 gives -7 % B = -7 and the start becomes B - 7. shiftX and shiftY keep the
            // offset back to map coordinates.
            ClearEmptiesOutside(tileRect);
            
            var blockStartRect = new MapRectStruct();
            var xStart = tileRect.X1 % GlobalMapUtils.MapBlockSize;
            var yStart = tileRect.Y1 % GlobalMapUtils.MapBlockSize;
            blockStartRect.X1 = xStart >= 0 ? xStart : GlobalMapUtils.MapBlockSize + xStart;
            blockStartRect.Y1 = yStart >= 0 ? yStart : GlobalMapUtils.MapBlockSize + yStart;
            blockStartRect.X2 = blockStartRect.X1 + tileRect.Width;
            blockStartRect.Y2 = blockStartRect.Y1 + tileRect.Height;

            var shiftX = tileRect.X1 - blockStartRect.X1;
            var shiftY = tileRect.Y1 - blockStartRect.Y1;
            // The block-local rect is cut into chunks that end at multiples of 30 or at the rect's
            // edge. In each chunk, rect holds the coordinates reduced modulo MapBlockSize, so
            // EmptinessPositions can be tested against it.
            for (int x = blockStartRect.X1; x < blockStartRect.X2; )
            {
                var xStep = GetEmptinessStep(x, blockStartRect.X2);
                if (xStep <= 0) break;
                for (int y = blockStartRect.Y1; y < blockStartRect.Y2; )
                {
                    var yStep = GetEmptinessStep(y, blockStartRect.Y2);
                    if (yStep <= 0) break;
                    var rect = new MapRectStruct
                    {
                        X1 = x % GlobalMapUtils.MapBlockSize,
                        Y1 = y % GlobalMapUtils.MapBlockSize,
                    };
                    rect.X2 = rect.X1 + xStep;
                    rect.Y2 = rect.Y1 + yStep;
                    for (var i = 0; i < GlobalMapUtils.EmptinessPositions.Length; i++)
                    {
                        var pos = GlobalMapUtils.EmptinessPositions[i];
                        if (!rect.Contains(pos)) continue;
                        // x - rect.X1 is the start of the chunk's block, so adding the shift and
                        // the position's own coordinates gives the map position. An empty is added
                        // only where none is already showing.
                        var truePos = new MapPosStruct(shiftX + x - rect.X1 + pos.X, shiftY + y - rect.Y1 + pos.Y);
                        var objAtPos = _showingEmpties.Find(v => truePos.Equals(v.CurrentPosition));
                        if (objAtPos == null)
                        {
                            AddEmptiness(truePos, GlobalMapUtils.GetEmptinessId(i));
                        }
                    }
                    y += yStep;
                }
                x += xStep;
            }
        }

        private int GetEmptinessStep(int x, int maxX)
        {
            // Distance from x to the next multiple of 30, capped by maxX: x = 45 with maxX = 100
            // gives min(60, 100) - 45 = 15. The caller's loop ends on a step of zero or less.
            return Mathf.Min(30 * (1 + x / 30), maxX) - x;
        }

        private void AddEmptiness(MapPosStruct pos, int id)
        {
            GlobalMapEmptySpaceView obj;
            // Reuses the most recently cached empty with the same id. Init(id) runs only when a
            // new empty is created from EmptinessTemplate under Container.
            var usedIndex = _emptiesCache.FindLastIndex(v => v.EmptinessId == id);
            if (usedIndex == -1)
            {
                var go = NGUITools.AddChild(Container.gameObject, EmptinessTemplate);
                obj = go.GetComponent<GlobalMapEmptySpaceView>();
                obj.Init(id);
            }
            else
            {
                obj = _emptiesCache[usedIndex];
                _emptiesCache.RemoveAt(usedIndex);
            }
            obj.gameObject.SetActive(true);
            obj.SetPosition(pos);
            _showingEmpties.Add(obj);
        }

        private void ClearEmptiesOutside(MapRectStruct rect)
        {
            // An empty covers EmptySpaceSize cells around its position, with the odd extra cell on
            // the high side, so size 5 spans pos - 2 to pos + 3. Empties whose span no longer
            // intersects rect are deactivated and cached.
            var minIncordsShif = GlobalMapUtils.EmptySpaceSize / 2;
            var maxCordsShift = minIncordsShif + GlobalMapUtils.EmptySpaceSize % 2;
            for (int i = 0; i < _showingEmpties.Count;)
            {
                var obj = _showingEmpties[i];
                var pos = obj.CurrentPosition;
                var objRect = new MapRectStruct
                {
                    X1 = pos.X - minIncordsShif,
                    X2 = pos.X + maxCordsShift,
                    Y1 = pos.Y - minIncordsShif,
                    Y2 = pos.Y + maxCordsShift,
                };
                if (!rect.Intersects(objRect))
                {
                    _emptiesCache.Add(obj);
                    obj.gameObject.SetActive(false);
                    _showingEmpties.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        private GlobalMapTileView FindTileAtPos(MapPosStruct pos)
        {
            // Linear search over the active tiles.
            return _showingObjects.FirstOrDefault(tile => tile.CurrentMapPos.Equals(pos));
        }

        private int GetTileIndex(MapPosStruct pos)
        {
            if (TileSprites == null || TileSprites.Count == 0)
            {
                throw new InvalidOperationException("Tile Textures are not inited!");
            }
            var count = TileSprites.Count;
            // With one sprite the index is 0; otherwise GlobalMapUtils.GetRandomTileIndex derives
            // it from the position and sprite count.
            if (count <= 1) return 0;
            return GlobalMapUtils.GetRandomTileIndex(pos, count);
        }
        
        private void PositionObj(MapPosStruct pos)
        {
            var tileIndex = GetTileIndex(pos);
            var obj = GetFreeTile(tileIndex);
            obj.Set(pos);
        }

        private GlobalMapTileView GetFreeTile(int tileIndex)
        {
            // Cached tiles are reused only with the same TileIndex, because Init, which sets the
            // sprite, runs only for new instances. Returns null when Template yields no
            // GlobalMapTileView.
            if (tileIndex < 0 || tileIndex >= TileSprites.Count) throw new InvalidOperationException("Wrong tile index counted");
            var cached = GetFreeFromCache(tileIndex);
            if (cached == null)
            {
                var t = Instantiate(Template);
                if (t == null) return null;
                cached = t.GetComponent<GlobalMapTileView>();
                if (cached == null) return null;
                cached.Init(Container.transform, TileSprites[tileIndex], tileIndex, TileSize);
            }
            else
            {
                cached.gameObject.SetActive(true);
            }
            
            _showingObjects.Add(cached);
            return cached;
        }

        private GlobalMapTileView GetFreeFromCache(int tileIndex)
        {
            var index = _cache.FindIndex(tile => tile.TileIndex == tileIndex);
            if (index == -1) return null;
            var r = _cache[index];
            _cache.RemoveAt(index);
            return r;
        }

        #endregion ObjectPoolingFunctionality
        
        #region Getters

        public Vector3 GetViewPosition()
        {
            // Reads ViewBounds' world position in the parent's local space; Y is negated when
            // GlobalMapUtils inverts the map axis.
            var pos = ViewBounds.transform.position;
            var scrollViewPos = transform.parent.InverseTransformPoint(pos);
            if (GlobalMapUtils.Instance.InvertMapAxisY)
            {
                scrollViewPos.y = -scrollViewPos.y;
            }  
            return scrollViewPos;
        }     

        public Rect GetViewRect()
        {
            var pos = GetViewPosition();
            // The rect is centred on the view position and scaled by the view's x scale. yMin
            // rises by TopMenusHeight and the height drops by both menu heights, which cuts out
            // the menu bands.
            var size = new Vector2(ViewBounds.width, ViewBounds.height) * ViewTransform.localScale.x;
            return new Rect(pos.x - size.x / 2, pos.y - size.y / 2 + TopMenusHeight, size.x, size.y - TopMenusHeight - BottomMenusHeight);
        }

        private static bool FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize, Vector2 additionalScreenMultiplier)
        {
           // The old bounds are saved so the return value can report whether the padded rect
           // differs. Padding is a truncated fraction of the unpadded size per side: width 10 with
           // 0.5 adds 5 on each side, giving width 20.
           var x1 = rect.X1;
           var x2 = rect.X2;
           var y1 = rect.Y1;
           var y2 = rect.Y2;
           FillRect(ref rect, pixelRect, cellSize);
           
           if (additionalScreenMultiplier.x > 0 || additionalScreenMultiplier.y > 0)
           {
               var xAdd = (int)(rect.Width * additionalScreenMultiplier.x);
               var yAdd = (int)(rect.Height * additionalScreenMultiplier.y);
               rect.X1 -= xAdd;
               rect.Y1 -= yAdd;
               rect.X2 += xAdd;
               rect.Y2 += yAdd;
           }
           return rect.X1 != x1 || rect.X2 != x2 || rect.Y1 != y1 || rect.Y2 != y2;
        }

        private static void FillRect(ref MapRectStruct rect, Rect pixelRect, Vector2 cellSize)
        {
            // Flooring the minimum and ceiling the maximum includes partly covered cells: xMin 150
            // and xMax 420 with cell 100 give X1 = 1 and X2 = 5.
            rect.X1 = (int)Math.Floor(pixelRect.xMin / cellSize.x);
            rect.Y1 = (int)Math.Floor(pixelRect.yMin / cellSize.y);
            rect.X2 = (int)Math.Ceiling(pixelRect.xMax / cellSize.x);
            rect.Y2 = (int)Math.Ceiling(pixelRect.yMax / cellSize.y);
        }
        #endregion Getters
        
        private IEnumerator DelayedUpdateMap()
        {
            yield return new WaitForSeconds(DelayTime);
            UpdateMap();
        }

        public Vector3 MapPosToRealPosition(MapPosStruct position)
        {
            // Converts with the cell size and a half-cell offset.
            return GlobalMapUtils.Instance.ConvertToRealPosition(position, CellSize, new Vector2(CellSize * 0.5f, CellSize * 0.5f));
        }

        public Vector3 MapPosToScrollViewPosition(MapPosStruct position)
        {
            var realPos = MapPosToRealPosition(position) + (Vector3)CustomScrollOfffset;
            // An orthographic camera uses the position as is. Otherwise the offset from ViewBounds
            // to the view transform, in the parent's space with z dropped, is added, so the bounds
            // that GetViewPosition reads end up on the target.
            if (View.Camera.orthographic)
            {
                return realPos;
            }
            var offset = transform.parent.transform.InverseTransformVector(ViewTransform.transform.position - ViewBounds.transform.position);
            offset.z = 0;
            return realPos + offset;
        }

        /// <summary>
        /// Chooses between GlobalMapUtils.CellSize and MapTowerCellSize, and decides whether zoom
        /// adds padding.
        /// </summary>
        public enum CellSizeType
        {
            Normal,
            Towers
        }
    }
}
