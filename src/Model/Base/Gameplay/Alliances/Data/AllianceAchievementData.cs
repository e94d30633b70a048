/*
 * Achievement state of an alliance. Next to the achievement list, five dictionaries keep per-user
 * counters keyed by a long; troops trained and resources robbed are doubles, while the other three
 * counters are longs.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceAchievementData
	{
		[Json("l")]
		public bool AchievementLevelsEnabled;

		[Json("a")]
		public List<AllianceAchievement> Achievements;

		[Json("lc")]
		public DateTime LastTimeMembersDataCollected;

		[Json("tu")]
		public Dictionary<long, double> TroopsTrainedByUser;

		[Json("lu")]
		public Dictionary<long, long> RaidLocationsCompletedByUser;

		[Json("ru")]
		public Dictionary<long, double> ResourcesRobbedByUser;

		[Json("du")]
		public Dictionary<long, long> DailyQuestsCompletedByUser;

		[Json("ku")]
		public Dictionary<long, long> OpponentLossesPowerPointsByUser;
	
	}
}
