/*
 * Static entry for one daily quest, linking a quest id to a daily quest type id, a localized name,
 * a kind and a rareness.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Quests.Data;

namespace Assets.Model.Base.Gameplay.Static.Data {
	public class DailyQuestDescription {
		[Json.Json("i")] public int QuestId;
		[Json.Json("t")] public int DailyQuestTypeId;
		[Json.Json("n")] public LocalizedText Name;
		[Json.Json("k")] public DailyQuestKind Kind;
		[Json.Json("r")] public DailyQuestRareness Rareness;
	}
}
