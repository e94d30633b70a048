/*
 * Builds achievement sprite names of the form Achiv_{typeId}_{level} from per-type level
 * thresholds set in the Inspector. An unknown type, missing thresholds or a level below the first
 * threshold yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    [AddComponentMenu("Braredex/Bindings/Alliance Achievement Sprite Name Helper")]
    public class AllianceAchSpriteNameHelper : MonoBehaviour
    {
        private const string AchievementMask = "Achiv_{0}_{1}";

        // ReSharper disable once InconsistentNaming
        public List<AchievementTypeInfo> TypeInfoList;

        public string GetSpriteName(int typeId, int achievementLevel)
        {
            if (TypeInfoList == null || !TypeInfoList.Any())
            {
                return string.Empty;
            }

            var typeInfo = TypeInfoList.FirstOrDefault(t => t.TypeId == typeId);
            if (typeInfo == null)
            {
                return string.Empty;
            }   

            var spriteLevel = GetSpriteLevel(achievementLevel, typeInfo.Levels);

            return spriteLevel == null ? string.Empty : string.Format(AchievementMask, typeId, spriteLevel);
        }

        /// <summary>
        /// Finds the last threshold not above achievementLevel, taking Levels as ascending. Example
        /// with Levels [0, 5, 10]: 0 gives 0, 3 gives 1 (the first band counts as 1 once above
        /// zero), 7 gives 1, 12 gives 2 and -1 gives null.
        /// </summary>
        private static int? GetSpriteLevel(int achievementLevel, IList<int> typeIdLevels)
        {
            if (typeIdLevels == null)
            {
                return null;
            }

            if (typeIdLevels.Count == 0)
            {
                return null;
            }

            var last = typeIdLevels.Count;

            for (var i = 0; i < last; i++)
            {
                var next = i + 1;
                if (achievementLevel >= typeIdLevels[i])
                {
                    if (next == last || achievementLevel < typeIdLevels[next])
                    {
                        return i == 0 && achievementLevel > 0 ? next : i;
                    }
                }
            }

            return null;
        }

        [Serializable]
        public class AchievementTypeInfo
        {
            public int TypeId;
            public List<int> Levels;
        }
    }
}
