/*
 * Defines a retry policy for HTTP requests: a retry count, an array of timeouts, request ids, and
 * callbacks for each retry, timeout and result lookup outcome.
 */
namespace Assets.Model.Base.Network.HttpServer.Failover {
    public interface IHttpFailover {
        bool ReadTimeoutExtending { get; }
        int Retries { get; }
        int[] Timeouts { get; }

        string GetNextRequestId();
        void OnRetrySent();
        void OnTimeout();
        void OnTimeoutOnRead();
        void OnExtendedTimeoutReadDone();
        void OnRequestResultNotFound();
        void OnRequestResultRestored();
    }
}
