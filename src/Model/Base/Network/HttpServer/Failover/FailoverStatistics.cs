/*
 * Counts failover events and reports how much each counter changed since a snapshot taken with
 * Copy, as a DTO with short JSON keys.
 */
namespace Assets.Model.Base.Network.HttpServer.Failover
{
	public class FailoverStatisticsDto
	{
		[Json.Json("n")]
		public int? RetryRequestsSent;
		[Json.Json("t")]
		public int? Timeouts;
		[Json.Json("a")]
		public int? TimeoutsOnRead;
		[Json.Json("e")]
		public int? ExtendedTimeoutReadDone;
		[Json.Json("b")]
		public int? AbortDuringRead;
		[Json.Json("d")]
		public int? RequestsRestored;
		[Json.Json("m")]
		public int? RequestsResponsesNotFound;
	}

	public class FailoverStatistics
	{
		/// <summary>
		/// Copied by Copy but not included in the delta.
		/// </summary>
		public int Revision;

		public int RetryRequestsSent;
		public int Timeouts;
		public int TimeoutsOnRead;
		public int ExtendedTimeoutReadDone;
		public int AbortDuringRead;
		public int RequestsRestored;
		public int RequestsResponsesNotFound;

		/// <summary>
		/// Field-by-field snapshot, suitable as the original argument to GetDelta.
		/// </summary>
		public FailoverStatistics Copy()
		{
			return new FailoverStatistics()
			{
				Revision = Revision,

				RetryRequestsSent = RetryRequestsSent,
				Timeouts = Timeouts,
				TimeoutsOnRead = TimeoutsOnRead,
				ExtendedTimeoutReadDone = ExtendedTimeoutReadDone,
				AbortDuringRead = AbortDuringRead,
				RequestsRestored = RequestsRestored,
				RequestsResponsesNotFound = RequestsResponsesNotFound,
			};
		}

		/// <summary>
		/// Subtracts the snapshot's counters from this instance's, so Timeouts of 5 now and 3 in
		/// original gives 2.
		/// </summary>
		public FailoverStatisticsDto GetDelta(FailoverStatistics original)
		{
			return new FailoverStatisticsDto()
			{
				RetryRequestsSent = DiffOrNull(original, stats => stats.RetryRequestsSent),
				Timeouts = DiffOrNull(original, stats => stats.Timeouts),
				TimeoutsOnRead = DiffOrNull(original, stats => stats.TimeoutsOnRead),
				ExtendedTimeoutReadDone = DiffOrNull(original, stats => stats.ExtendedTimeoutReadDone),
				AbortDuringRead = DiffOrNull(original, stats => stats.AbortDuringRead),
				RequestsRestored = DiffOrNull(original, stats => stats.RequestsRestored),
				RequestsResponsesNotFound = DiffOrNull(original, stats => stats.RequestsResponsesNotFound),
			};
		}

		private int? DiffOrNull(FailoverStatistics other, System.Func<FailoverStatistics, int> valueFunc)
		{
			var value = valueFunc(this);
			var otherValue = valueFunc(other);

			// An unchanged counter yields null rather than 0, so the DTO carries values only for
			// counters that moved; a counter that went down gives a negative delta.
			return value == otherValue ? default(int?) : value - otherValue;
		}
	}
}
