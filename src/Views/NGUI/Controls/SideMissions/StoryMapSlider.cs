/*
 * Lays out a vertical story map from part prefabs and a repeating background, then tweens the
 * slider camera to the item of the latest level-up unlock. Start checks the scene references,
 * records the camera's local y and the main container height, and starts FocusOnItem.
 * StartCoroutine runs that coroutine up to its first yield at once, so _partsAmount is set and
 * CreateItemsAndBackground has built the parts and backgrounds before the first Update. A few
 * frames later the coroutine finds the focus item, clamps its height to the ConstraintWidget
 * bounds and passes the target to MoveCameraToItem. After that, whenever the camera moves, Update
 * appends a part or a background once the camera's offset reaches half of a container's height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.SideMissions
{
    public class StoryMapSlider : MonoBehaviour
    {
        public StoryMapView View;
        public int TopOffset = 260;
        public UIDraggableCamera SliderCamera;

        public DragCamera DragCamera;
        public UIWidget BackgroundContainer;

        public UIWidget ItemsContainer;
        public UIWidget Map;
        public UIWidget MainContainer;

        public List<GameObject> ItemsPartsPrefabs;
        public GameObject BackgroundPrefab;
        public TweenPosition Tweener;
        public UIWidget ConstraintWidget;
        public UIWidget CameraWidget;


        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Camera local y from the previous check. Update compares against it and does nothing
        /// until the camera has moved.
        /// </summary>
        private float _cameraYposition;
        /// <summary>
        /// Height of MainContainer, read once in Start. The background stack grows until it is at
        /// least this tall and at least as tall as the items column.
        /// </summary>
        private float _mainHeight;
        /// <summary>
        /// Number of map parts to build, one for each entry of the helper's PrefabIndexesUsage
        /// table. It is zero until FocusOnItem runs.
        /// </summary>
        private int _partsAmount;

        /// <summary>
        /// Prefab cache filled by GetItemGameObject at each prefab's own index, so it can hold null
        /// gaps. It is recreated if it is found null.
        /// </summary>
        private List<GameObject> _loadedObjects = new List<GameObject>();
        /// <summary>
        /// Widgets of the instantiated backgrounds, in stacking order. Their count decides whether
        /// a new one adds to the container height or replaces it.
        /// </summary>
        private readonly List<UIWidget> _loadedBackgrounds = new List<UIWidget>();
        /// <summary>
        /// A part's position in this list is the index passed to StoryMapPart.Set, and it is the
        /// index that GetStartPrefabIndex selects.
        /// </summary>
        private readonly List<UIWidget> _loadedItemsParts = new List<UIWidget>();

        /// <summary>
        /// If any reference is missing, Start logs a debug line and returns before the camera
        /// position is recorded, so FocusOnItem never starts.
        /// </summary>
        [ContextMenu("test")]
        protected void Start()
        {
            if (View == null)
            {
                Log.Debug("View is null");
                return;
            }

            if (ItemsContainer == null || BackgroundContainer == null)
            {
                Log.Debug("Container is null");
                return;
            }

            if (MainContainer == null)
            {
                Log.Debug("MainContainer is null");
                return;
            }

            if (DragCamera == null)
            {
                Log.Debug("DragCamera is null");
                return;
            }


            if (Map == null)
            {
                Log.Debug("Map is null");
                return;
            }

            if (SliderCamera == null)
            {
                Log.Debug("SliderCamera is null");
                return;
            }

            _cameraYposition = SliderCamera.transform.localPosition.y;
            _mainHeight = MainContainer.localSize.y;
            StartCoroutine(FocusOnItem());
        }

        private IEnumerator FocusOnItem()
        {
            // Set here so that AddMapItemPrefab, reached through CreateItemsAndBackground below,
            // knows when to stop.
            _partsAmount = SingletonBehavior<StoryMapHelper>.Instance.PrefabIndexesUsage.Length;
            var itemIndex = View.Context.GetLastLevelUpUnlockedItem();
            // The part that should hold the item: the index of the last level-up threshold that is
            // not above itemIndex.
            var partIndex = GetStartPrefabIndex(itemIndex);

            // The map is built only when nothing has been built yet, so a repeated run reuses the
            // existing parts instead of stacking new ones.
            if (_loadedItemsParts.Count == 0 && _loadedBackgrounds.Count == 0)
            {
                CreateItemsAndBackground();
            }

            // One frame passes after the widgets are created and resized, before any part is
            // looked up.
            yield return null;

            // The focus is dropped without logging when the target part was never built, for
            // example when a prefab was missing and the build loop stopped early.
            if (_loadedItemsParts == null || _loadedItemsParts.Count == 0 || partIndex >= _loadedItemsParts.Count)
            {
                yield break;
            }

            var part = _loadedItemsParts[partIndex];
            if (part == null)
            {
                yield break;
            }
            var storymapPartScript = part.GetComponent<StoryMapPart>();
            if (storymapPartScript == null)
            {
                yield break;
            }
            var focusItem = storymapPartScript.GetLevelUpItem(itemIndex);
            if (focusItem == null)
            {
                yield break;
            }
            // Two more frames pass before the item's world position is read.
            yield return null;
            yield return null;
            var verticalPosition = focusItem.transform.position.y;
            // NGUI orders world corners bottom-left, top-left, top-right, bottom-right, so index 1
            // gives the top edge and index 0 the bottom edge.
            var containerTop = ConstraintWidget.worldCorners[1].y;
            var containerBottom = ConstraintWidget.worldCorners[0].y;
            if (!CameraWidget)
            {
                yield break;
            }
            var cameraHeightInWorld = Math.Abs(CameraWidget.worldCorners[0].y - CameraWidget.worldCorners[1].y);
            // The camera centre may only move between these edges, which keeps its view inside the
            // constraint widget. With bottom -5, top 5 and a view 2 high, the centre is limited to
            // -4 through 4, so an item at -4.5 targets -4.
            var bottomEdge = containerBottom + cameraHeightInWorld / 2;
            var topEdge = containerTop - cameraHeightInWorld / 2;
            // The bottom check runs first. When the view is taller than the container, bottomEdge
            // lies above topEdge, and the target ends up at bottomEdge.
            if (bottomEdge > verticalPosition)
            {
                verticalPosition = bottomEdge;
            }
            else if (topEdge < verticalPosition)
            {
                verticalPosition = topEdge;
            }
            // Only y changes; the camera keeps its current world x and z.
            MoveCameraToItem(SliderCamera.transform, new Vector3(SliderCamera.transform.position.x, verticalPosition, SliderCamera.transform.position.z));
            yield break;
        }

        /// <summary>
        /// from and to are set first, then ResetToBeginning and PlayForward restart the tween from
        /// the camera's current world position, even if an earlier tween was still playing.
        /// </summary>
        private void MoveCameraToItem(Transform cameraTransfrom, Vector3 targetPosition)
        {
            Tweener.worldSpace = true;
            Tweener.from = cameraTransfrom.position;
            Tweener.enabled = true;
            Tweener.to = targetPosition;
            Tweener.ResetToBeginning();
            Tweener.PlayForward();
        }

        /// <summary>
        /// The do-while adds at least one part even when the count is zero; AddMapItemPrefab
        /// returns early once the count is reached. If a prefab is missing the count does not grow
        /// and the loop stops.
        /// </summary>
        private void CreateItemsAndBackground()
        {
            do
            {
                var partsBefore = _loadedItemsParts.Count;
                AddMapItemPrefab();
                if (_loadedItemsParts.Count == partsBefore)
                {
                    break;
                }
            } while (_loadedItemsParts.Count < _partsAmount);

            // Backgrounds are stacked until they are at least as tall as both the main container
            // and the items column. The loop condition never changes here, so only a break ends
            // it: a missing or flat background stops it too.
            do
            {
                var backgroundsBefore = _loadedBackgrounds.Count;
                AddNewBackgroundPrefab();
                if (_loadedBackgrounds.Count == backgroundsBefore || _loadedBackgrounds[backgroundsBefore].localSize.y <= 0)
                {
                    break;
                }

                if (BackgroundContainer.localSize.y >= _mainHeight &&
                    BackgroundContainer.localSize.y >= ItemsContainer.localSize.y)
                {
                    break;
                }
            } 
            while (_loadedItemsParts.Count <= _partsAmount);
        }

        /// <summary>
        /// Scans every threshold without breaking and keeps the last index whose value does not
        /// exceed startItemIndex. With thresholds 0, 10, 25, item index 12 gives 1 and item index
        /// 30 gives 2. An empty table, or an item below every threshold, gives 0.
        /// </summary>
        public static int GetStartPrefabIndex(int startItemIndex)
        {
            var result = 0;
            var startLabelRange = SingletonBehavior<StoryMapHelper>.Instance.LevelUpLabelRangeValue;
            for (var i = 0; i < startLabelRange.Length; i++)
            {
                if (startLabelRange[i] <= startItemIndex)
                {
                    result = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Caches prefabs by index; each cached entry is stored at its own prefab index.
        /// </summary>
        private GameObject GetItemGameObject(int index)
        {
            // может уже загрузили такую игрушку
            if (_loadedObjects == null)
            {
                _loadedObjects = new List<GameObject>();
            }

            // A cache hit is returned without looking at ItemsPartsPrefabs again.
            if (_loadedObjects.Count > index && _loadedObjects[index] != null)
                return _loadedObjects[index];

            //загзрузили. если не нашли подходящую.
            if (ItemsPartsPrefabs == null ||
                !ItemsPartsPrefabs.Any() ||
                index >= ItemsPartsPrefabs.Count)
            {
                Log.Debug("Suitable ItemsPartsPrefabs wasn't found StoryMapSlider");
                return null;
            }

            var prefab = ItemsPartsPrefabs[index];
            
            if (prefab != null)
            {
                // Pads the cache with nulls so the prefab lands at its own index. Caching index 3
                // in an empty list adds four entries and fills the last one.
                while (_loadedObjects.Count <= index)
                    _loadedObjects.Add(null);
                _loadedObjects[index] = prefab;
                return prefab;
            }

            Log.Debug("Prefab is null");
            return null;
        }

        private GameObject GetBackgroundObject()
        {
            if (BackgroundPrefab != null)
            {
                return BackgroundPrefab;
            }

            Log.Debug("Background Prefab is null");
            return null;
        }

        /// <summary>
        /// Appends one part below the existing ones and grows the items container and the map by
        /// its height. It does nothing once _partsAmount parts exist.
        /// </summary>
        private void AddMapItemPrefab()
        {
            if (_loadedItemsParts.Count == _partsAmount)
            {
                return;
            }

            var currentIndexUse = _loadedItemsParts.Count;
            // The usage table maps a part's position to a prefab index, and prefab 0 is used past
            // the end of the table. With a table of 2, 0, 1, the third part (position 2) uses
            // prefab 1.
            var indexUse = SingletonBehavior<StoryMapHelper>.Instance.PrefabIndexesUsage.Length <= currentIndexUse ? 0 : SingletonBehavior<StoryMapHelper>.Instance.PrefabIndexesUsage[currentIndexUse];
            var prefab = GetItemGameObject(indexUse);

            if (prefab == null)
            {
                return;
            }

            // Adding prefab to container
            var newItem = ItemsContainer.gameObject.AddChildWithInit(prefab, null, true);

            if (newItem == null)
            {
                return;
            }

            var newItemElement = newItem.GetComponent<UIWidget>();
            if (newItemElement == null)
            {
                return;
            }

            // A new part goes at y equal to minus the container's current height, directly under
            // the previous part. With a container 300 high, the part is placed at y -300.
            var pos = GetObjectPosition(ItemsContainer);
            newItem.transform.localPosition = pos;

            // The first part replaces the container's starting height with its own; later parts
            // add their height to it. The map grows by the part's height every time, including the
            // first.
            var height = _loadedItemsParts.Count > 0
                ? (int) (ItemsContainer.localSize.y + newItemElement.localSize.y)
                : (int) newItemElement.localSize.y;

            ItemsContainer.SetDimensions((int)ItemsContainer.localSize.x, height);
            Map.SetDimensions((int)Map.localSize.x, (int)Map.localSize.y + (int)(newItemElement.localSize.y));
            // The widget is recorded before the StoryMapPart check, so a part without that script
            // still counts toward _partsAmount.
            _loadedItemsParts.Add(newItemElement);
            var script = newItem.GetComponent<StoryMapPart>();

            if (script == null)
            {
                Log.Debug("there is no StoryMapPart attached to item");
                return;
            }

            // Passes the part's position in the stack, not its prefab index.
            script.Set(View, currentIndexUse, DragCamera);
        }

        /// <summary>
        /// Stacks backgrounds in BackgroundContainer the same way parts are stacked, with no count
        /// limit. If the added object has no UIWidget, AddChildWithInit has already run, but the
        /// object is neither sized nor counted.
        /// </summary>
        private void AddNewBackgroundPrefab()
        {
            var prefab = GetBackgroundObject();
            if (prefab == null)
            {
                return;
            }

            // Adding prefab to container
            var newItem = BackgroundContainer.gameObject.AddChildWithInit(prefab, null, true);

            if (newItem == null)
            {
                return;
            }

            var newItemElement = newItem.GetComponent<UIWidget>();
            if (newItemElement == null)
            {
                Log.Debug("background Item has no UIWidget");
                return;
            }

            var pos = GetObjectPosition(BackgroundContainer);
            newItem.transform.localPosition = pos; //default background position
            // Stretches the background across the container's width. Its height stays the prefab's
            // own.
            SetBackgroundAnchors(newItemElement, BackgroundContainer.transform);
            var height = _loadedBackgrounds.Count > 0
                ? (int) (BackgroundContainer.localSize.y + newItemElement.localSize.y)
                : (int) newItemElement.localSize.y;
            BackgroundContainer.SetDimensions((int)BackgroundContainer.localSize.x, height);
            _loadedBackgrounds.Add(newItemElement);
        }

        protected void Update()
        {
            // Any movement larger than Double.Epsilon counts, so almost every camera change
            // triggers the checks below.
            if (Math.Abs(SliderCamera.transform.localPosition.y - _cameraYposition) <= Double.Epsilon)
            {
                return;
            }


            _cameraYposition = SliderCamera.transform.localPosition.y;
            //check if we need to add new items

            var lastItemAddingAllowed = _loadedItemsParts != null && _loadedItemsParts.Count >= _partsAmount;
            // A part is added only while fewer than _partsAmount exist and the camera's offset has
            // reached half the items container's height. At most one part is added per frame.
            if (!CheckWiggetFitsCamera(ItemsContainer, SliderCamera) && !lastItemAddingAllowed)
            {
                AddMapItemPrefab();
            }

            // A background is added under the same camera test, but only while the background
            // stack is shorter than the items column.
            if (!CheckWiggetFitsCamera(BackgroundContainer, SliderCamera))
            {
                if (BackgroundContainer.localSize.y < ItemsContainer.localSize.y)
                {
                    AddNewBackgroundPrefab();
                }
            }
        }

        /// <summary>
        /// Position just under the current content: x is 0 and y is minus the container height.
        /// </summary>
        private static Vector2 GetObjectPosition(UIWidget container)
        {
            return new Vector2(0, -container.localSize.y);
        }

        /// <summary>
        /// Treats the widget as covering the camera while the camera's absolute local y is below
        /// half the widget height. With a height of 1000, a camera at -520 fails the test. A null
        /// widget counts as fitting, so nothing is added for it.
        /// </summary>
        private static bool CheckWiggetFitsCamera(UIWidget widget, UIDraggableCamera camera)
        {
            if (widget == null)
            {
                return true;
            }

            var height =  widget.localSize.y;
            var pos = camera.transform.localPosition.y;
            return Math.Abs(pos) < height/2;
        }


        /// <summary>
        /// Anchors only the left and right edges to the parent, with zero offset, so the width
        /// follows the parent and the height is left alone. ResetAnchors and UpdateAnchors apply
        /// the change at once.
        /// </summary>
        private static void SetBackgroundAnchors(UIRect widget, Transform parent)
        {
            widget.leftAnchor.target = parent;
            widget.rightAnchor.target = parent;
            widget.rightAnchor.absolute = 0;
            widget.leftAnchor.absolute = 0;
            widget.ResetAnchors();
            widget.UpdateAnchors();
        }
    }
}
