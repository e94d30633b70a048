/*
 * Static daily quest settings: daily refresh count and delay in hours, the cap on closed quests,
 * quest types and descriptions, refresh limits per kind, and bonus quest counts per kind in arrays
 * by VIP level.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class StaticDailyQuestData {
		[Json.Json("r")] public int RefreshesNumberPerDay;
		[Json.Json("d")] public double RefreshDelayHours;
		[Json.Json("m")] public int MaximumClosedQuests;
		[Json.Json("t")] public List<DailyQuestType> DailyQuestTypes;
		[Json.Json("q")] public List<DailyQuestDescription> QuestDescriptions;
		[Json.Json("rl")] public Dictionary<DailyQuestKind, int> RefreshLimitByKind;
		[Json.Json("cl")] public Dictionary<DailyQuestKind, int[]> QuestCountBonusByVipLevel;
	}
}
