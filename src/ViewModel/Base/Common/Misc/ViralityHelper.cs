/*
 * Builds the list of prizes a user gets for one level of an achievement type, using the user's
 * achievement records and the static level table. The public reward methods resolve the type from
 * StaticData and pick a level index from the user's first prize-available achievement or, failing
 * that, the last read one. They then turn that level's resources, gold, skill points, blocks,
 * market items, VIP points, robberies and troops into trophy entries sorted by weight. An offset
 * of 1 moves the index back one level, so the preceding level's reward is shown.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class ViralityHelper
    {
        /// <summary>
        /// Returns the first achievement of the type whose prize can still be claimed, or null when
        /// there is none; the list order decides which one wins.
        /// </summary>
        public static Achievement GetFirstAvailabelAchievement(UserReadContext user, AchievementTypeId typeId)
        {
            return user.Stats.Achievements.FirstOrDefault(a => a.TypeId == typeId && a.IsPrizeAvailable);
        }
        
        /// <summary>
        /// Returns the last achievement of the type marked read, or null; its level is used only
        /// when no prize is available.
        /// </summary>
        private static Achievement GetLastReadAchievement(UserReadContext user, AchievementTypeId typeId)
        {
            return user.Stats.Achievements.LastOrDefault(a => a.TypeId == typeId && a.IsRead);
        }
        
        /// <summary>
        /// Maps the user's progress to an index into type.LevelInfos and returns both. Example: an
        /// available achievement at Level 3 gives index 2 with offset 0 and index 1 with offset 1.
        /// With no available achievement but a read one at Level 3, the index is 3, one past what
        /// the available case would give.
        /// </summary>
        private static void GetAchievementLevelInfo(UserReadContext user, AchievementType type, out AchievementTypeLevelInfo levelInfo, out int curLevelIndex, int offset = 0)
        {
            levelInfo = null;
            var lastAchievement = GetLastReadAchievement(user, type.TypeId);
            var firstAvailableAchievement = GetFirstAvailabelAchievement(user, type.TypeId);
            // When the user has neither kind of achievement, the index stays 0 and the offset is
            // not applied, so both reward methods show the first level.
            curLevelIndex = 0;
            
            if (firstAvailableAchievement != null)
            {
                curLevelIndex = firstAvailableAchievement.Level - 1 - offset;
            }
            else if (lastAchievement != null)
            {
                curLevelIndex = lastAchievement.Level - offset;
            }

            // A read achievement whose Level equals LevelInfos.Count, or an offset that pushes the
            // index below zero, leaves levelInfo null.
            if (curLevelIndex >= type.LevelInfos.Count || curLevelIndex < 0)
            {
                return;
            }
            levelInfo = type.LevelInfos[curLevelIndex];
        }
        
        public static IEnumerable<Parameters> GetAchievementReward(UserReadContext user, AchievementTypeId typeId)
        {
            return GetAchievementReward(user,
                StaticData.Current.AchievementData.GetAchievementType(typeId));
        }
        
        public static IEnumerable<Parameters> GetPreviousAchievementReward(UserReadContext user, AchievementTypeId typeId)
        {
            return GetAchievementReward(user,
                StaticData.Current.AchievementData.GetAchievementType(typeId), 1);
        }

        /// <summary>
        /// Returns null when the type is unknown or no level index fits, so callers must handle
        /// null. Otherwise it returns entries sorted by descending trophy weight.
        /// </summary>
        public static IEnumerable<Parameters> GetAchievementReward(UserReadContext user, AchievementType type, int offset = 0)
        {
            if (type == null)
                return null;

            AchievementTypeLevelInfo levelInfo;
            int currLevel;
            GetAchievementLevelInfo(user, type, out levelInfo, out currLevel, offset);

            if (levelInfo == null)
                return null;
            
            //Resources
            var prizeList = levelInfo.Resources ?? new Resources();
            // Gold prize is folded into the resource bundle so it is listed with the other
            // resources; levelInfo.Resources, when present, is restored once the list is built.
            prizeList.GoldMoney += levelInfo.GoldMoneyPrize;
            var trophies = TrophiesHelper.GetTrophiesContexts(prizeList).ToList();
            prizeList.GoldMoney -= levelInfo.GoldMoneyPrize;
            
            //SP
            if (levelInfo.SkillPoints > 0)
            {
                trophies.Add(new Parameters { Trophy = Types.SkillPoints, DoubleValue = levelInfo.SkillPoints });
            }
            
            //Blocks
            if (levelInfo.ConstructionBlockPrize > 0)
            {
                trophies.Add(new Parameters { Trophy = Types.ConstructionBlocks, DoubleValue = levelInfo.ConstructionBlockPrize });
            }
            
            //BlackMarketItems
            if (levelInfo.BlackMarketItemsPrize.Count > 0)
            {
                trophies.AddRange(TrophiesHelper.GetBlackMarketItems(user, levelInfo.BlackMarketItemsPrize));
            }
            
            //VipPoints
            if (levelInfo.VipPoints > 0)
            {
                trophies.Add(new Parameters { Trophy = Types.VipPoints, DoubleValue = levelInfo.VipPoints });
            }
            
            //Robberies
            int robberyCount = GetRobberyCount(type, levelInfo, currLevel);
            // GetRobberyCount can yield zero or a negative difference; either adds no robbery
            // entry.
            if (robberyCount > 0)
            {
                trophies.Add(new Parameters { Trophy = Types.Robberies, Count = robberyCount });
            }
            
            //Troops
            if (levelInfo.TroopsPrize != null)
            {
                trophies.AddRange(TrophiesHelper.GetTrophiesContexts(levelInfo.TroopsPrize));
            }
            
            return trophies.OrderByDescending(t => TrophiesHelper.GetTrophyWeight(t));
        }
        
        /// <summary>
        /// Returns the robbery counter of the level at index currLevel minus that of the nearest
        /// earlier level with a positive counter, so only the increase is counted. Example:
        /// counters [2, 0, 5] with currLevel 2 give 5 - 2 = 3. With no earlier positive counter,
        /// the full value is returned. currLevel is the in-range index from
        /// GetAchievementLevelInfo, so the loop stays inside LevelInfos.
        /// </summary>
        private static int GetRobberyCount(AchievementType type, AchievementTypeLevelInfo levelInfo, int currLevel)
        {
            if (type == null || levelInfo == null)
                return 0;

            var counter = levelInfo.RobberyCounter;
            var i = currLevel - 1;
            for (; i >= 0; i--)
            {
                var linfo = type.LevelInfos[i];
                if (linfo.RobberyCounter > 0)
                {
                    counter -= linfo.RobberyCounter;
                    break;
                }
            }

            return counter;
        }
    }
}
