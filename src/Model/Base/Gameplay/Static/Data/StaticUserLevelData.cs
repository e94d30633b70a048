/*
 * Points per user level and the prizes granted at given levels, read from JSON.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticUserLevelData
    {
        [JsonAttribute("p")]
        public int[] PointsForLevel;

        [JsonAttribute("a")]
        public Dictionary<int, UserPrize> PrizesForLevel;

        [JsonAttribute("t")]
        public int TechnologyLearnedPoints;

        [JsonAttribute("td")]
        public int TechnologyWithDrawingsLearnedPoints;

        [JsonAttribute("tu")]
        public int TechnologyUpgradePoints;

        [JsonAttribute("bf")]
        public int BuildingFunctionalPoints;

        [JsonAttribute("bfu")]
        public int BuildingFunctionalUpgradePoints;

        /// <summary>
        /// Merges the prizes of every level from startLevel to endLevel inclusive that has an
        /// entry. It reads StaticData.Current.UserLevelData rather than this instance. For example,
        /// with start 3, end 5 and entries at 3 and 5, the result merges both. If start is greater
        /// than end, the result is an empty UserPrize.
        /// </summary>
        public UserPrize GetPrize(int startLevel, int endLevel)
        {
            var prize = new UserPrize();

            for (int i = startLevel; i <= endLevel; i++)
            {
                if (StaticData.Current.UserLevelData.PrizesForLevel.ContainsKey(i))
                {
                    // The result of Merge is assigned back, so each step builds on the prize
                    // merged so far.
                    prize = prize.Merge(StaticData.Current.UserLevelData.PrizesForLevel[i]);
                }
            }

            return prize;
        }
    }
}
