/*
 * Serializable pair of a tournament statistics type and its numeric value, both set by the
 * constructor.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class TournamentStatisticsItem
	{
		public TournamentStatisticsItem(TournamentStatsType statsType, double value)
		{
			this.StatsType = statsType;
			this.Value = value;
		}

		[Json.Json("s")]
		public TournamentStatsType StatsType;

		[Json.Json("p")]
		public double Value;
	}
}
