/*
 * Singleton holding integer tables that StoryMapPart indexes by part number to offset its items.
 * It overrides DestroyOnLoad to return false.
 */
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.SideMissions
{
    public class StoryMapHelper : SingletonBehavior<StoryMapHelper>
    {
        public int[] PrefabIndexesUsage;
        public int[] LevelUpLabelRangeValue;
        public int[] StoryLabelRangeValues;

        #region Overrides of SingletonBehavior<StoryMapHelper>

        protected override bool DestroyOnLoad
        {
            get { return false; }
        }
        #endregion
    }
}
