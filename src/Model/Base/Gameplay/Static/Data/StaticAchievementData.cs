/*
 * Static achievement prizes and types. GetAchievementType returns null when no type has the id and
 * throws when two types share it.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Achievements;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticAchievementData {
		[Json.Json("ap")] public int[] AchievementPrizes;
		[Json.Json("at")] public AchievementType[] AchievementTypes;

		public AchievementType GetAchievementType(AchievementTypeId typeId) {
			return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
		}
	}
}
