// Stands in for the Facebook SDK's FB: answers every call at once and sends nothing anywhere.
// Init succeeds; sign-in signs in one local test identity (TestUser, with a token and the
// permissions asked for) until LogOut; the Graph calls the client makes (/me with its fields or
// ids_for_business, /me/friends, /me/permissions, POST / closing requests) answer from that
// identity: two friends (the first holds a game account in the auth stand-in's data, user 2001)
// and one pending invite from that friend; an app request goes to the recipients given (the
// friends when none are given); app events are dropped.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    /// <summary>
    /// Answers every call synchronously from static in-memory state. A token in
    /// AccessToken.CurrentAccessToken marks the signed-in state, Granted gathers the permissions
    /// asked for, and Closed remembers request ids deleted through a POST to "/". API and
    /// AppRequest return data only after LogInWithReadPermissions; before that they answer with the
    /// NotSignedIn error. API picks a route from the path and the "fields" form value, builds the
    /// JSON by string concatenation, and passes it back in one Result type that serves the login,
    /// Graph and app-request callbacks alike.
    /// </summary>
    public static class FB
    {
        private const string NotSignedIn = "Not signed in to Facebook";

        /// <summary>
        /// Shared by the token, the /me answers and the invite's recipient, so all of them name the
        /// same player.
        /// </summary>
        public const string TestUserId = "100000000000001";
        /// <summary>
        /// Left without its closing brace: the /me route appends the permissions and apprequests
        /// members and then closes the object.
        /// </summary>
        private const string TestUser = "{\"id\":\"" + TestUserId + "\",\"name\":\"Alex Tester\",\"email\":\"alex.tester@example.com\","
            + "\"first_name\":\"Alex\",\"last_name\":\"Tester\",\"locale\":\"en_US\",\"link\":\"https://facebook.invalid/" + TestUserId + "\","
            + "\"timezone\":0,\"gender\":\"male\",\"picture\":{\"data\":{\"url\":\"https://facebook.invalid/" + TestUserId + ".jpg\",\"is_silhouette\":false}}";
        /// <summary>
        /// Each entry is an id followed by a name; /me/friends reads both, and AppRequest uses the
        /// ids as its default recipients.
        /// </summary>
        private static readonly string[][] Friends =
        {
            new[] { "100000000000002", "Sam Friend" },
            new[] { "100000000000003", "Kim Friend" }
        };
        /// <summary>The first friend's invite to cluster 1 from its game account 2001 (data "i_cluster_socialId_invite", as FacebookManager sends it).</summary>
        private const string Invite = "{\"data\":[{\"id\":\"500000000000001\",\"created_time\":\"2026-01-01T00:00:00+0000\",\"data\":\"i_1_2001_invite\","
            + "\"message\":\"Join me\",\"from\":{\"id\":\"100000000000002\",\"name\":\"Sam Friend\"},\"to\":{\"id\":\"" + TestUserId + "\",\"name\":\"Alex Tester\"}}]}";

        /// <summary>
        /// Only LogOut clears Granted, so permissions from several logins add up. Closed is never
        /// cleared, so a closed invite stays gone for the rest of the process.
        /// </summary>
        private static readonly HashSet<string> Granted = new HashSet<string>();
        private static readonly HashSet<string> Closed = new HashSet<string>();
        /// <summary>
        /// Incremented before use, so the first request id is 600000000000001.
        /// </summary>
        private static int _lastRequestId;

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
        /// Signs in the test identity with the permissions asked for, as if the player accepted the dialog.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // A repeated login keeps the existing token; a new token string appears only after
            // LogOut.
            if (AccessToken.CurrentAccessToken == null)
            {
                AccessToken.CurrentAccessToken = new AccessToken("test-token-" + Guid.NewGuid().ToString("N"), TestUserId);
            }
            // Null permissions count as none.
            Granted.UnionWith(permissions ?? new string[0]);
            if (callback != null)
            {
                callback(new Result
                {
                    RawResult = "{\"access_token\":\"" + AccessToken.CurrentAccessToken.TokenString + "\",\"user_id\":\"" + TestUserId + "\"}"
                });
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Granted.Clear();
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            string fields = null;
            if (formData != null)
            {
                formData.TryGetValue("fields", out fields);
            }
            // For example, "/me?x=1" becomes "/me". The fields filter is read only from formData,
            // so "/me?fields=ids_for_business" without formData gets the full /me answer.
            var path = query.Split('?')[0];
            string raw = null;
            // This branch must come before the plain "/me" branch, or the ids_for_business request
            // would get the profile answer.
            if (IsLoggedIn && path == "/me" && fields == "ids_for_business")
            {
                raw = "{\"ids_for_business\":{\"data\":[{\"id\":\"" + TestUserId + "\",\"app\":{\"id\":\"1\"}}]},\"id\":\"" + TestUserId + "\"}";
            }
            else if (IsLoggedIn && path == "/me")
            {
                // The invite is listed until its id has been closed through the POST route.
                raw = TestUser + ",\"permissions\":" + Permissions() + ",\"apprequests\":" + (Closed.Contains("500000000000001") ? "{\"data\":[]}" : Invite) + "}";
            }
            else if (IsLoggedIn && path == "/me/friends")
            {
                raw = "{\"data\":[" + string.Join(",", Friends.Select(f => "{\"id\":\"" + f[0] + "\",\"name\":\"" + f[1] + "\"}")) + "]}";
            }
            else if (IsLoggedIn && path == "/me/permissions")
            {
                raw = Permissions();
            }
            else if (IsLoggedIn && path == "/" && method == HttpMethod.POST && formData != null && formData.ContainsKey("ids"))
            {
                // For example, ids "a,b" adds both to Closed and answers {"a":true,"b":true}.
                var ids = formData["ids"].Split(',');
                Closed.UnionWith(ids);
                raw = "{" + string.Join(",", ids.Select(id => "\"" + id + "\":true")) + "}";
            }
            if (callback != null)
            {
                // When no route matched, the error text tells a signed-out player apart from an
                // unsupported request.
                callback(raw == null ? new Result { Error = IsLoggedIn ? "Unsupported request " + query : NotSignedIn } : new Result { RawResult = raw });
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, string data = null, string title = null,
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            // Without a callback nothing happens at all, and the request counter does not advance.
            if (callback == null)
            {
                return;
            }
            if (!IsLoggedIn)
            {
                callback(new Result { Error = NotSignedIn });
                return;
            }
            // Only a null list falls back to the friends; an empty list stays empty.
            var recipients = (to ?? Friends.Select(f => f[0])).ToList();
            // The constant needs long arithmetic; the result is turned into a string.
            var requestId = (600000000000000 + ++_lastRequestId).ToString();
            callback(new Result
            {
                RequestID = requestId,
                To = recipients,
                RawResult = "{\"request\":\"" + requestId + "\",\"to\":[" + string.Join(",", recipients.Select(r => "\"" + r + "\"")) + "]}"
            });
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to = null,
            string data = null, string title = null, FacebookDelegate<IAppRequestResult> callback = null)
        {
            // The action type and object id are ignored; the request is handled like a plain one.
            AppRequest(message, to, data, title, callback);
        }

        public static void LogAppEvent(string logEvent, Dictionary<string, object> parameters = null)
        {
        }

        private static string Permissions()
        {
            // With no permissions granted this returns {"data":[]}.
            return "{\"data\":[" + string.Join(",", Granted.Select(p => "{\"permission\":\"" + p + "\",\"status\":\"granted\"}")) + "]}";
        }

        /// <summary>
        /// Members a given call does not set keep their defaults, so Cancelled is always false and
        /// ResultDictionary always null.
        /// </summary>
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
