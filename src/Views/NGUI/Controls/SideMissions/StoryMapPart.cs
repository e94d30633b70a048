/*
 * Gives the level-up and story items of one story-map section their global indexes, the shared
 * view and the drag camera. Set is expected before Start: it stores the view, part index and
 * camera, and takes the level-up offset from StoryMapHelper. Start then numbers each level-up item
 * as its position plus that offset. Each story item becomes its position plus the part's story
 * offset, and story items are hidden when the part has none. GetLevelUpItem maps a global index
 * back to an item's GameObject.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.NGUI.Controls.Bindings;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.SideMissions
{
    public class StoryMapPart : MonoBehaviour
    {
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int IndexOffset { get; private set; }

        public List<StoryMapLevelUpItemDataContext> LevelUpItems;
        public List<StoryMapStoryItemDataContext> StoryUpItems;
        private int _partIndex;
        private StoryMapView _view;
        private DragCamera _dragCamera;

        public void Set(StoryMapView view, int partIndex, DragCamera dragCamera)
        {
            _view = view;
            _partIndex = partIndex;
            int[] indexes = StoryMapHelper.Instance.LevelUpLabelRangeValue;

            // Parts past the end of the table get offset 0: with the table {0, 12, 25}, part 1
            // gets 12 and part 3 gets 0.
            IndexOffset = indexes.Length <= partIndex ? 0 : indexes[partIndex];
            _dragCamera = dragCamera;
        }

        protected void Start()
        {
            // If Set was not called, Start only logs this and goes on numbering items with a null
            // view and offset 0.
            if (_view == null)
            {
                Log.Debug("StoryMapView is not set Index:");
            }

            SetLevelUpItemsInfo();
            SetStoryItemsInfo();
        }

        public GameObject GetLevelUpItem(int index)
        {
            for (int pos = 0; pos < LevelUpItems.Count; pos++)
            {
                // Inverts the numbering from SetLevelUpItemsInfo: with offset 12, index 14 matches
                // position 2. The method returns null when no position matches or that item is
                // null.
                int ind = pos + IndexOffset;
                if (ind != index)
                    continue;
                var item = LevelUpItems[pos];
                if (item != null)
                {
                    return item.gameObject;
                }
            }
            return null;
        }

        #region Private Methods

        private void SetLevelUpItemsInfo()
        {
            if (LevelUpItems == null || LevelUpItems.Count == 0)
            {
                return;
            }
            for (int index = 0; index < LevelUpItems.Count; index++)
            {
                var item = LevelUpItems[index];
                if (item == null)
                {
                    // A null entry stops the loop, so later items get neither a view nor a camera.
                    return;
                }
                item.SetView(_view, index + IndexOffset);
                // Items without a handler still get their view and index; only the camera hand-off
                // is skipped.
                if (item.Handler == null)
                    continue;
                item.Handler.DragCamera = _dragCamera;
            }
        }

        private void SetStoryItemsInfo()
        {
            if (StoryUpItems == null || StoryUpItems.Count == 0)
            {
                return;
            }

            // Unlike level-up items, a part beyond this table gets no offset instead of 0, and all
            // its story items are deactivated below.
            int? offset = StoryMapHelper.Instance.StoryLabelRangeValues.Length > _partIndex
                ? StoryMapHelper.Instance.StoryLabelRangeValues[_partIndex]
                : (int?)null;

            for (int index = 0; index < StoryUpItems.Count; index++)
            {
                var item = StoryUpItems[index];
                if (item == null)
                {
                    return;
                }
                if (!offset.HasValue)
                {
                    item.gameObject.SetActive(false);
                    continue;
                }
                // Story numbering restarts at this part's offset, for example offset 40 gives
                // positions 0 and 1 the indexes 40 and 41.
                item.SetView(_view, index + offset.Value);
                if (item.Handler == null)
                    continue;
                item.Handler.DragCamera = _dragCamera;
            }

        }
        #endregion
    }
}
