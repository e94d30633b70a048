/*
 * Holds story map tables indexed by part number: the prefab each part uses, and the first level-up
 * and story item index of each part.
 */
using Assets.Model.Base.Common.Logging;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.SideMissions
{
    public class StoryMapHelper : SingletonBehavior<StoryMapHelper>
    {
        public int[] PrefabIndexesUsage;

        public int[] LevelUpLabelRangeValue; //first is 0

        public int[] StoryLabelRangeValues;

        protected override bool DestroyOnLoad { get { return false; } }
    }
}
