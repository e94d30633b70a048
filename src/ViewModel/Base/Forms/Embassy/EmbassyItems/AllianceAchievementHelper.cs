/*
 * Computes alliance achievement bonuses from static data: the total alliance rating bonus across
 * achievement levels, and the player's claimable active bonus for one achievement type.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Embassy.EmbassyItems
{
	public static class AllianceAchievementHelper
	{
		public static double GetRatingBonus(int[] levels)
		{
			if (levels == null)
			{
				return 0;
			}
			double bonus = 0;
			// Position i holds the level of type id i+1, and a level of 0 is skipped. For example,
			// levels [2, 0] count only type 1 at level 2; if its BonusAllianceRatingK is 0.05, the
			// result is 5.
			for (var i = 0; i < levels.Length; i++)
			{
				if (levels[i] == 0)
				{
					continue;
				}
				var type = i + 1;
				var typeModel = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(a => (int)a.TypeId == type);
				// Unknown types and types listed as disabled add nothing.
				if (typeModel == null || StaticData.Current.AllianceData.DisabledAchievementTypes != null && StaticData.Current.AllianceData.DisabledAchievementTypes.Contains((int)typeModel.TypeId))
				{
					continue;
				}
				bonus += typeModel.GetLevelInfo(levels[i]).BonusInfo.BonusAllianceRatingK;
			}
			return bonus * 100;
		}

		public static AlianceAchievementBonusInfo GetActiveBonus(UserReadContext user, AllianceAchievementTypeId typeId)
		{
			var type = StaticData.Current.AllianceData.GetAchievementType(typeId);
			if (type == null)
			{
				return null;
			}
			var userData = user.Stats.AllianceAchievements.FirstOrDefault(a => a.TypeId == typeId);
			if (userData == null || userData.LevelsInfo == null || userData.LevelsInfo.Count == 0)
			{
				return null;
			}
			int? takenLevel = null;
			foreach (var kv in userData.LevelsInfo)
			{
				var currentLevel = kv.Key;
				var levelData = kv.Value;
				if (levelData.BonusState != AllianceAchievementBonusState.Active)
				{
					continue;
				}
				var levelType = type.GetLevelInfo(currentLevel);
				if (!levelType.BonusInfo.HasUserBonus())
				{
					continue;
				}
				// Among levels whose bonus is Active and has a user bonus, the lowest one is kept.
				// For example, active levels 3 and 1 yield the bonus of level 1, and null is
				// returned if none qualify.
				if (takenLevel != null && (takenLevel == null || currentLevel >= takenLevel.Value))
				{
					continue;
				}
				takenLevel = currentLevel;
			}
			if (takenLevel == null)
			{
				return null;
			}
			var userLevel = type.GetLevelInfo(takenLevel.Value);
			return userLevel.BonusInfo;
		}
	}
}
