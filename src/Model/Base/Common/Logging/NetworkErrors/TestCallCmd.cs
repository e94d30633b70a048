/*
 * An HTTP GET used as a network probe: it asks caches for a fresh response and sets a Timeout of
 * 5000. When it succeeds or fails, it stores the URL, the response length and any exception in
 * Result. It then passes the HttpCmd lifecycle hooks to handlers set through the chained If*
 * methods.
 */
using System;
using Assets.Model.Base.Common.Logging.Records;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;

namespace Assets.Model.Base.Common.Logging.NetworkErrors
{
    public class TestCallCmd : HttpCmd<HttpRequest, HttpResponse>, ICmd
    {
        private readonly CmdNotifier<TestCallCmd> _notifier;

        public TestCallCmd(string url)
        {
            _notifier = new CmdNotifier<TestCallCmd>(this);
            Timeout = 5000;
            Request = new HttpRequest(url, "GET", "TestCall");
            // These headers ask caches not to serve a stored copy, so the probe reaches the real
            // server.
            Request.HttpHeaders.Add("Cache-Control", "no-cache, no-store, must-revalidate");
        }

        public LogTestResult Result { get; private set; }

        public string Tag
        {
            get { return Request.Tag; }
        }

        public TestCallCmd IfStarting(Action<TestCallCmd> handler)
        {
            _notifier.SetOnStarting(handler);
            return this;
        }

        public TestCallCmd IfOk(Action<TestCallCmd> handler)
        {
            _notifier.SetOnOk(handler);
            return this;
        }

        public TestCallCmd IfError(Action<TestCallCmd> handler)
        {
            _notifier.SetOnError(handler);
            return this;
        }

        public TestCallCmd IfFinished(Action<TestCallCmd> handler)
        {
            _notifier.SetOnFinished(handler);
            return this;
        }

        protected override bool OnHttpStarting()
        {
            _notifier.OnStarting();
            return false;
        }

        protected override void OnHttpOk(bool fromCommandCache = false)
        {
            // Result is set before the handlers are notified, so OK and error handlers can read
            // it.
            Result = new LogTestResult(Request.Url, GetResponseLength());
            _notifier.OnOk();
        }

        protected override void OnHttpError(Exception e)
        {
            Result = new LogTestResult(Request.Url, GetResponseLength(), e);
            _notifier.OnError();
        }

        protected override void OnHttpFinished()
        {
            _notifier.OnFinished();
        }

        private long GetResponseLength()
        {
            // -1 means no response body at all, which keeps it apart from an empty body of length
            // 0.
            return Response != null && Response.HttpData != null ? Response.HttpData.Length : -1;
        }
    }
}
