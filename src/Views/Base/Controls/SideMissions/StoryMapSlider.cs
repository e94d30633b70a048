/*
 * Builds a vertically scrolling story map from stacked section prefabs and tiled backgrounds, and
 * moves the camera to the last unlocked level-up item. Start checks the scene references, records
 * the camera height and the main container height, and starts FocusOnItem. FocusOnItem loads
 * sections and backgrounds until they fill the view, waits frames for layout, finds the focus item
 * through its section, and tweens the camera there. After that, Update adds one more section or
 * background whenever the camera scrolls past half of the matching container's height. Each new
 * child is placed at the container's current height below zero, and the container then grows by
 * the child's height.
 */
using System.Collections;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Initialization;
using Assets.Views.Base.Common.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.SideMissions
{
    public class StoryMapSlider : MonoBehaviour
    {
        public int TopOffset = 260;

        /// <summary>
        /// Cache of prefab references by prefab index, padded with nulls; it holds prefabs, not
        /// instances.
        /// </summary>
        private List<GameObject> _loadedObjects = new List<GameObject>();

        private readonly List<UIWidget> _loadedBackgrounds = new List<UIWidget>();
        /// <summary>
        /// Instantiated sections in stacking order, so a section's position in this list is the
        /// part number passed to StoryMapPart.Set.
        /// </summary>
        private readonly List<UIWidget> _loadedItemsParts = new List<UIWidget>();

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public StoryMapView View;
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

        /// <summary>
        /// Camera local y seen last; Update does nothing until it changes.
        /// </summary>
        private float _cameraYposition;
        private float _mainHeight;

        /// <summary>
        /// Number of sections the map may hold, which is the length of PrefabIndexesUsage; it is
        /// set in FocusOnItem.
        /// </summary>
        private int _partsAmount;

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

            // The coroutine runs synchronously up to its first yield, so the sections and
            // backgrounds are created and _partsAmount is set before Start returns.
            StartCoroutine(FocusOnItem());
        }

        IEnumerator FocusOnItem()
        {
            _partsAmount = StoryMapHelper.Instance.PrefabIndexesUsage.Length;

            var itemIndex = View.Context.GetLastLevelUpUnlockedItem();
            // The section that holds the focus item, found from the level-up start indexes.
            var partIndex = GetStartPrefabIndex(itemIndex);

            if (_loadedItemsParts.Count == 0 && _loadedBackgrounds.Count == 0)
            {
                // first loading of items to calculate offset
                CreateItemsAndBackground();
            }

            yield return null;
            // waiting for positions calculation of opened objects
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
            // Searches only that section; if the index falls outside it, nothing is focused.
            var focusItem = storymapPartScript.GetLevelUpItem(itemIndex);
            if (focusItem == null)
            {
                yield break; // should never occur
            }
            
            yield return null;
            yield return null;
            // waiting slider camera boundaries calculations
            var verticalPosition = focusItem.transform.position.y;
            // NGUI worldCorners run bottom-left, top-left, top-right, bottom-right, so index 1
            // gives the top edge and index 0 the bottom edge.
            var containerTop = ConstraintWidget.worldCorners[1].y;
            var containerBottom = ConstraintWidget.worldCorners[0].y;
            if (!CameraWidget)
            {
                yield break;
            }
            var cameraHeightInWorld = Math.Abs(CameraWidget.worldCorners[0].y - CameraWidget.worldCorners[1].y);
            // Keeps the camera centre half a camera height inside the constraint. Example: bottom
            // -10, top 10 and a camera height of 4 give limits of -8 and 8, so an item at 9 is
            // focused at 8.
            var bottomEdge = containerBottom + cameraHeightInWorld / 2.0f;
            var topEdge = containerTop - cameraHeightInWorld / 2.0f;
            if (bottomEdge > verticalPosition)
            {
                verticalPosition = bottomEdge;
            }
            else if (topEdge < verticalPosition)
            {
                verticalPosition = topEdge;
            }
            MoveCameraToItem(SliderCamera.transform,
                new Vector3(SliderCamera.transform.position.x, verticalPosition, SliderCamera.transform.position.z));
        }

        /// <summary>
        /// Reconfigures the shared tween to run in world space from the current camera position to
        /// the target, and restarts it from the beginning.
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
        /// The do/while adds at least one part even when the count is zero. AddMapItemPrefab
        /// returns early if a prefab is missing, and then the count does not grow and the loop
        /// stops.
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
            // Backgrounds are added until one fails or has no height, or until their container is
            // at least as tall as both the main container and the sections.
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
            } while (_loadedItemsParts.Count <= _partsAmount);
        }

        /// <summary>
        /// Returns the last part whose start index is not above the item. Example: starts of 0, 10
        /// and 25 with item 12 give part 1. An item below every start, or an empty table, gives 0.
        /// </summary>
        public static int GetStartPrefabIndex(int startItemIndex)
        {
            var lastPrefab = 0;

            var rangeValues = StoryMapHelper.Instance.LevelUpLabelRangeValue;
            for (var i = 0; i < rangeValues.Length; i++)
            {
                if (rangeValues[i] <= startItemIndex)
                {
                    lastPrefab = i;
                }
            }
            return lastPrefab;
        }

        /// <summary>
        /// Returns the prefab for an index, caching it in _loadedObjects and padding that list with
        /// nulls up to the index. A missing or null prefab gives null and is not cached.
        /// </summary>
        private GameObject GetItemGameObject(int index)
        {
            if (_loadedObjects==null)
            {
                _loadedObjects = new List<GameObject>();
            }
            // check if object already was loaded
            if (_loadedObjects.Count > index && _loadedObjects[index] != null)
            {
                return _loadedObjects[index];
            }

            if (ItemsPartsPrefabs == null || !ItemsPartsPrefabs.Any() || index >= ItemsPartsPrefabs.Count)
            {
                Log.Debug("Suitable ItemsPartsPrefabs wasn't found StoryMapSlider");
                return null;
            }

            var result = ItemsPartsPrefabs[index];

            if (result != null)
            {
                while (_loadedObjects.Count <= index)
                {
                    _loadedObjects.Add(null);
                }
                _loadedObjects[index] = result;
                return result;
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
        /// Appends the next section below the stacked ones. It does nothing once _partsAmount
        /// sections exist or when the prefab cannot be created.
        /// </summary>
        private void AddMapItemPrefab()
        {
            if (_loadedItemsParts.Count == _partsAmount)
            {
                return;
            }

            var itemIncrement = _loadedItemsParts.Count;

            // Past the end of PrefabIndexesUsage, the first prefab is used.
            var itemPrefabIndex = StoryMapHelper.Instance.PrefabIndexesUsage.Length > itemIncrement ? StoryMapHelper.Instance.PrefabIndexesUsage[itemIncrement] : 0;

            var prefab = GetItemGameObject(itemPrefabIndex);
            if (prefab == null)
            {
                return;
            }

            var instance = ItemsContainer.gameObject.AddChildWithInit(prefab);
            if (instance == null)
            {
                return;
            }
            var itemWidget = instance.GetComponent<UIWidget>();
            if (itemWidget == null)
            {
                return;
            }
            var position = GetObjectPosition(ItemsContainer);
            instance.transform.localPosition = position;
            // The first section sets the container height to its own height, and later sections
            // add to it. Example: a 500-tall first section and a 400-tall second one place the
            // second section at y -500 and make the container 900 tall.
            var containerHeight = _loadedItemsParts.Count > 0 ? (ItemsContainer.localSize.y + itemWidget.localSize.y) : itemWidget.localSize.y;
            ItemsContainer.SetDimensions((int)ItemsContainer.localSize.x, (int)containerHeight);
            // The map grows by each section's height on top of its existing size.
            Map.SetDimensions((int)Map.localSize.x, (int)Map.localSize.y + (int)itemWidget.localSize.y);
            _loadedItemsParts.Add(itemWidget);

            // The section is recorded before this check, so a prefab without StoryMapPart still
            // counts toward _partsAmount.
            var storymapScript = instance.GetComponent<StoryMapPart>();
            if (storymapScript == null)
            {
                Log.Debug(("there is no StoryMapPart attached to item"));
                return;
            }
            
            storymapScript.Set(View, itemIncrement, DragCamera);
        }

        /// <summary>
        /// Stacks backgrounds the same way as sections, after first stretching each background to
        /// the container's width through its anchors.
        /// </summary>
        private void AddNewBackgroundPrefab()
        {
            var prefab = GetBackgroundObject();
            if (prefab == null)
            {
                return;
            }

            var instance = BackgroundContainer.gameObject.AddChildWithInit(prefab);
            if (instance == null)
            {
                return;
            }
            var itemWidget = instance.GetComponent<UIWidget>();
            if (itemWidget == null)
            {
                Log.Debug("background Item has no UIWidget");
                return;
            }
            var position = GetObjectPosition(BackgroundContainer);
            instance.transform.localPosition = position;

            SetBackgroundAnchors(itemWidget, BackgroundContainer.transform);

            var containerHeight = _loadedBackgrounds.Count > 0 ? (BackgroundContainer.localSize.y + itemWidget.localSize.y) : itemWidget.localSize.y;
            BackgroundContainer.SetDimensions((int)BackgroundContainer.localSize.x, (int)containerHeight);
            _loadedBackgrounds.Add(itemWidget);
        }

        /// <summary>
        /// Runs only on frames where the camera has moved, and adds at most one section and one
        /// background per frame.
        /// </summary>
        protected void Update()
        {
            if (Math.Abs(SliderCamera.transform.localPosition.y - _cameraYposition) <= double.Epsilon)
            {
                return;
            }
            _cameraYposition = SliderCamera.transform.localPosition.y;
            var partsLoadingFinished = _loadedItemsParts != null && _loadedItemsParts.Count >= _partsAmount;

            // A section is added while the camera is past half the section container's height and
            // not all parts exist yet.
            if ((!CheckWiggetFitsCamera(ItemsContainer, SliderCamera) && !partsLoadingFinished) )
            {
                AddMapItemPrefab();
            }
            
            // A background is added only while the backgrounds are shorter than the sections, so
            // background height follows section height.
            if (!CheckWiggetFitsCamera(BackgroundContainer, SliderCamera) && BackgroundContainer.localSize.y < ItemsContainer.localSize.y )
            {
                AddNewBackgroundPrefab();
            }
        }


        /// <summary>
        /// Local position at x 0 and y minus the container's current height, which is the offset
        /// where the next child is stacked.
        /// </summary>
        private static Vector2 GetObjectPosition(UIWidget container)
        {
            return new Vector2(0f, - container.localSize.y);
        }
        
        //checking if last background/item is reached
        private static bool CheckWiggetFitsCamera(UIWidget widget, UIDraggableCamera camera)
        {
            if (widget == null)
            {
                return true;
            }
            // Example: a 1000-tall container with the camera at y -400 fits, since 400 is below
            // 500. At -600 it does not fit, and the caller adds a prefab. A null widget counts as
            // fitting.
            var containerHeight = widget.localSize.y;
            var cameraPosition = camera.transform.localPosition.y;

            // if offset is more than half of container length - adding new prefab 
            return Math.Abs(cameraPosition) < containerHeight / 2.0f;
        }

        // NGUI skips TopToBottom anchors update
        private static void SetBackgroundAnchors(UIRect widget, Transform parent)
        {
            widget.leftAnchor.target = parent;
            widget.rightAnchor.target = parent;
            widget.rightAnchor.absolute = 0;
            widget.leftAnchor.absolute = 0;
            // Reset and update apply the new left and right anchors immediately.
            widget.ResetAnchors();
            widget.UpdateAnchors();
        }
    }
}
