/*
 * Null-object failover. Retries 0 makes HttpCmd skip the request-id headers and never retry, so
 * the null Timeouts is never indexed, and every event callback does nothing.
 */
namespace Assets.Model.Base.Network.HttpServer.Failover
{
	public sealed class HttpFailoverDisabled : IHttpFailover
	{
		public bool ReadTimeoutExtending
		{
			get
			{
				return false;
			}
		}

		public int Retries
		{
			get
			{
				return 0;
			}
		}

		public int[] Timeouts
		{
			get
			{
				return null;
			}
		}

		public string GetNextRequestId()
		{
			return null;
		}

		public void OnRetrySent()
		{
		}

		public void OnTimeout()
		{
		}

		public void OnTimeoutOnRead()
		{
		}

		public void OnExtendedTimeoutReadDone()
		{
		}

		public void OnRequestResultNotFound()
		{
		}

		public void OnRequestResultRestored()
		{
		}
	}
}
