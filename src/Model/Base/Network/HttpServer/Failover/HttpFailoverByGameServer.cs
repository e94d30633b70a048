/*
 * Counts failover events for all commands in process-wide static counters and hands out request
 * ids. Retry timeouts are set once through Initalize. Each On* callback bumps one counter and then
 * the shared Revision with Interlocked. GetStatisticsToSend uses Revision to snapshot the counters
 * and return only what changed since its previous call. Because every field is static, all
 * instances report into and read the same statistics and settings.
 */
using System.Globalization;
using System.Threading;

namespace Assets.Model.Base.Network.HttpServer.Failover
{
	public sealed class HttpFailoverByGameServer : IHttpFailover
	{
		/// <summary>
		/// Shared by every instance. Each event increments Revision after its own counter, so
		/// Revision grows by one per recorded event.
		/// </summary>
		private static readonly FailoverStatistics Statistics = new FailoverStatistics();

		private static FailoverStatistics _lastSentStatistics;

		private static bool _enableExtendingReadTimeout;

		private static long _requestId;
		
		private static int[] _timeouts;

		public static void Initalize(FailoverSettings settings)
		{
			_timeouts = settings.Timeouts;
			_enableExtendingReadTimeout = settings.ExtendedReadTimeoutEnabled;
		}

		public static FailoverStatisticsDto GetStatisticsToSend()
		{
			// Revision of the last reported snapshot, or 0 before the first report, so any
			// recorded event makes the next call report.
			var localLastStatistics = _lastSentStatistics != null ? _lastSentStatistics.Revision : 0;
			if (Statistics.Revision > localLastStatistics)
			{
				var snapshot = Statistics.Copy();
				// Before any report the delta is taken against an empty statistics object, so the
				// first call returns the full counts.
				var dto = snapshot.GetDelta(_lastSentStatistics ?? new FailoverStatistics());
				_lastSentStatistics = snapshot;
				return dto;
			}

			return null;
		}

		public int Retries
		{
			get
			{
				// One timeout per attempt. For example, Timeouts {10000, 20000, 30000} gives a
				// first attempt plus 2 retries. Before Initalize, or with null timeouts, this is
				// 0.
				return Timeouts != null ? Timeouts.Length - 1 : 0;
			}
		}

		public bool ReadTimeoutExtending
		{
			get
			{
				return _enableExtendingReadTimeout;
			}
		}

		public int[] Timeouts
		{
			get
			{
				return _timeouts;
			}
		}

		public string GetNextRequestId()
		{
			// Ids start at "1" and are unique within the process; Interlocked keeps concurrent
			// callers from getting the same value.
			return Interlocked.Increment(ref _requestId).ToString(CultureInfo.InvariantCulture);
		}

		public void OnRetrySent()
		{
			Interlocked.Increment(ref Statistics.RetryRequestsSent);
			Interlocked.Increment(ref Statistics.Revision);
		}

		public void OnTimeout()
		{
			Interlocked.Increment(ref Statistics.Timeouts);
			Interlocked.Increment(ref Statistics.Revision);
		}

		public void OnTimeoutOnRead()
		{
			Interlocked.Increment(ref Statistics.TimeoutsOnRead);
			Interlocked.Increment(ref Statistics.Revision);
		}

		public void OnExtendedTimeoutReadDone()
		{
			Interlocked.Increment(ref Statistics.ExtendedTimeoutReadDone);
			Interlocked.Increment(ref Statistics.Revision);
		}

		public void OnRequestResultRestored()
		{
			Interlocked.Increment(ref Statistics.RequestsRestored);
			Interlocked.Increment(ref Statistics.Revision);
		}

		public void OnRequestResultNotFound()
		{
			Interlocked.Increment(ref Statistics.RequestsResponsesNotFound);
			Interlocked.Increment(ref Statistics.Revision);
		}
	}
}
