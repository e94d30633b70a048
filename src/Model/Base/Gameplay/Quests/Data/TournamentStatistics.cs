/*
 * Serializable tournament statistics for one quest, with its prototype and quest ids and a list of
 * per-type values.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class TournamentStatistics
	{
		[Json.Json("p")]
		public int PrototypeId;

		[Json.Json("q")]
		public long QuestId;

		[Json.Json("s")]
		public List<TournamentStatisticsItem> Statistics;
	}
}
