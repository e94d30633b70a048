/*
 * Formats alliance rating figures as display strings. It covers occupied territory with a unit
 * label, territory points, the rating bonus from completed alliance achievements, and the summed
 * influence of achievement levels. All members are static and read shared state from AppModel,
 * StaticData and Localizer. Each string method returns an empty string when it has nothing
 * positive to show, so callers can bind the result directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.Embassy.EmbassyItems
{
	public class AllianceInfoHelper
	{
		/// <summary>
		/// The value is rounded to two decimals and then up to a whole number before scaling. For
		/// example, 1234.567 becomes 1235, which is 1.2 thousands and is shown with the
		/// over-thousand label. Exactly 1000 or 1040 give 1.0 thousands, which is not above 1, so
		/// the whole number itself is shown. The number is formatted with the current culture.
		/// </summary>
		public static string GetAllianceOccupiedTerritoryString(double val)
		{
			var terr = Math.Ceiling(Math.Round(val, 2));
			var thousands = Math.Round(terr/1000, 1);
			return thousands > 1
				? string.Format("{0} {1}", thousands, Localizer.Instance.Localize("controls-allianceRatingItem-towersAreaOverThousandSquare"))
				: string.Format("{0} {1}", terr, Localizer.Instance.Localize("controls-allianceRatingItem-towersAreaLessThousandSquare"));
		}

		public static string GetUserPointsForTerrytoryString(UserReadContext user)
		{
			var terr = Math.Ceiling(Math.Round(user.Alliance.Towers.OccupiedTeritoryPure, 2));
			return GetPointsForTerrytoryString(terr);
		}

		public static string GetPointsForTerrytoryString(double territory)
		{
			return territory > 0 
				? Math.Ceiling(Math.Round(territory, 2)).ToString(CultureInfo.InvariantCulture) 
				: string.Empty;
		}

		public static string GetBonusForAchievementsString(double territory, long allianceId)
		{
			var percent = AllianceAchievementHelper.GetRatingBonus(AppModel.AllianceNotes[allianceId].CompletedAchievementLevels);
			// Territory 2000 at 5 percent gives a bonus of 100. A bonus that rounds to 0 hides the
			// text even when the percent is positive.
			var bonus = Math.Round(territory * percent / 100);
			return percent > 0 && bonus > 0
				? string.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-bonusForAllianceAchievements"), bonus, percent)
				: string.Empty;
		}

		public static double ConvertAchievementInfluencePoints(double val)
		{
			return val*45;
		}

		public static string GetInfluenceForAchievementsString(List<Model.Base.Gameplay.Alliances.Data.AllianceAchievement> achievements)
		{
			if (!achievements.Any()) return string.Empty;
			var res = 0.0;
			foreach (var ach in achievements)
			{
				// Achievements whose type or level info is missing from static data are skipped
				// instead of failing the sum.
				var type = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(a => a.TypeId == ach.TypeId);
				if (type == null) continue;
				var info = type.GetLevelInfo(ach.Level);
				if (info == null) continue;
				res += ConvertAchievementInfluencePoints(info.BonusInfo.InfluencePoints);
			}
			return res > 0 ? res.ToString(CultureInfo.InvariantCulture) : string.Empty;
		}
	}
}
