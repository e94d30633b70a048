/*
 * Configures one instantiated section of the story map. The slider calls Set with the view, the
 * section's number and the drag camera. Start then gives every level-up and story item its global
 * index and the camera. A global index is the item's position in its list plus the section's
 * starting value from the StoryMapHelper tables, and GetLevelUpItem maps a global level-up index
 * back to its object.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Cameras;
using UnityEngine;

namespace Assets.Views.Base.Controls.SideMissions
{
    public class StoryMapPart : MonoBehaviour
    {
        public List<StoryMapLevelUpItemDataContext> LevelUpItems;

        public List<StoryMapStoryItemDataContext> StoryUpItems;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// First global level-up index of this part, read from LevelUpLabelRangeValue; it is 0 when
        /// the table has no entry for the part.
        /// </summary>
        public int IndexOffset { get; private set; }

        private int _partIndex;

        private StoryMapView _view;
        private DragCamera _dragCamera;

        public void Set(StoryMapView view, int partIndex, DragCamera dragCamera)
        {
            _view = view;
            _partIndex = partIndex;
            var rangeValues = StoryMapHelper.Instance.LevelUpLabelRangeValue;
            IndexOffset = rangeValues.Length > partIndex ? rangeValues[partIndex] : 0;
            _dragCamera = dragCamera;
        }

        /// <summary>
        /// Relies on Set having run first; otherwise the items receive a null view and indexes that
        /// start at 0.
        /// </summary>
        protected void Start()
        {
            if (_view == null)
            {
                Log.Debug("StoryMapView is not set Index:");
            }

            SetLevelUpItemsInfo();
            SetStoryItemsInfo();
        }

        /// <summary>
        /// Example: with IndexOffset 10 and index 12, the entry at position 2 matches. An index
        /// outside this part, or a null entry, gives null.
        /// </summary>
        public GameObject GetLevelUpItem(int index)
        {
            // looking for the suitable object via preset indexes offset.
            for (var i = 0; i < LevelUpItems.Count; i++)
            {
                var itemIndex = i + IndexOffset;
                if (itemIndex != index)
                {
                    continue;
                }

                var levelUpItem = LevelUpItems[i];
                if (levelUpItem != null)
                {
                    return levelUpItem.gameObject;
                }
            }
            return null;
        }
        
        private void SetLevelUpItemsInfo()
        {
            if (LevelUpItems == null || LevelUpItems.Count == 0)
            {
                return;
            }

            for (var i = 0; i < LevelUpItems.Count; i++)
            {
                var item = LevelUpItems[i];
                // A null entry ends the loop, so the items after it get no view and no index.
                if (item == null)
                {
                    return;
                }
                item.SetView(_view, i + IndexOffset);
                if (item.Handler == null)
                {
                    continue;
                }
                item.Handler.DragCamera = _dragCamera;
            }
        }

        private void SetStoryItemsInfo()
        {
            if (StoryUpItems == null || StoryUpItems.Count == 0)
            {
                return;
            }

            var rangeValues = StoryMapHelper.Instance.StoryLabelRangeValues;
            // Null when the story table has no entry for this part; in that case every story item
            // is hidden.
            var itemIndexRange = rangeValues.Length > _partIndex ? (int?)rangeValues[_partIndex] : null;

            for (var i = 0; i < StoryUpItems.Count; i++)
            {
                var item = StoryUpItems[i];
                if (item == null)
                {
                    return;
                }
                if (itemIndexRange == null)
                {
                    // if the part has no corresponding mission story bonus item 
                    item.gameObject.SetActive(false);
                    continue;
                }

                // Story items are numbered from this part's story start; for example, a start of 4
                // gives 4, 5, 6.
                item.SetView(_view, i + itemIndexRange.Value);
                if (item.Handler == null)
                {
                    continue;
                }
                item.Handler.DragCamera = _dragCamera;
            }
        }
    }
}
