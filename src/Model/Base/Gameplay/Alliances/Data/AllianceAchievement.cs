/*
 * One achievement of an alliance: its type, accumulated value and reached level.
 */
using Assets.Model.Base.Gameplay.Achievements;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceAchievement
	{
		[Json("i")]
		public AllianceAchievementTypeId TypeId;

		[Json("v")]
		public long Value;

		[Json("c")]
		public int Level;
	}
}
