// Stands in for the Facebook SDK's FB: answers every call at once and sends nothing anywhere.
// Init succeeds, sign-in is cancelled (nobody is ever signed in), Graph calls answer "not signed
// in", app requests are cancelled and app events are dropped.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        private const string NotSignedIn = "Not signed in to Facebook";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Answers as if the player closed the sign-in dialog.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
            {
                callback(new Result { Cancelled = true });
            }
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            if (callback != null)
            {
                callback(new Result { Error = NotSignedIn });
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, string data = null, string title = null,
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null)
            {
                callback(new Result { Cancelled = true });
            }
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to = null,
            string data = null, string title = null, FacebookDelegate<IAppRequestResult> callback = null)
        {
            AppRequest(message, to, data, title, callback);
        }

        public static void LogAppEvent(string logEvent, Dictionary<string, object> parameters = null)
        {
        }

        private class Result : ILoginResult, IGraphResult, IAppRequestResult
        {
            public string Error { get; set; }
            public string RawResult { get; set; }
            public bool Cancelled { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
            public string RequestID { get; set; }
            public IEnumerable<string> To { get; set; }
        }
    }
}
