using System;
using System.Text;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer;
using Json;

namespace Assets.Model.Base.Network.GameServer
{
    /// <summary>
    /// Serializes the DTO to JSON once, at construction; later changes to Dto are not reflected in
    /// Json.
    /// </summary>
    public class GameRequest<TDto> : GameRequest
    {
        public GameRequest(string method, TDto dto)
            : base(method)
        {
            Dto = dto;
            Json = JsonMain.ToJsonStr(dto);
        }

        /// <summary>
        /// Leaves Dto and Json unset for subclasses that fill them in OnSending.
        /// </summary>
        protected GameRequest(string method)
            : base(method)
        {
        }

        public TDto Dto { get; protected set; }
    }

    public class GameRequest : HttpRequest
    {
        private bool _built;

        /// <summary>
        /// Defaults to the current segment URL and POST; SetAddress or SetSegment can override the
        /// target afterwards.
        /// </summary>
        public GameRequest(string method)
        {
            ServerSegmentSettings segments = AppModel.Settings.GameServer.Segments;
            if (segments != null)
            {
                Url = segments.CurrentUrl;
            }
            HttpMethod = "POST";
            Tag = method;
            ServerMethod = method;
        }

        public string ServerMethod { get; protected set; }
        public string Json { get; protected set; }

        public bool SignatureVerificationOnResponseDisabled { get; private set; }
        public string SignatureSeed { get; private set; }

        public GameRequest SetAddress(string address)
        {
            Url = ServerSegmentSettings.AddressToUrl(address);
            return this;
        }

        public GameRequest SetSegment(int segmentId)
        {
            Url = AppModel.Settings.GameServer.Segments[segmentId];
            return this;
        }

        /// <summary>
        /// Lets the response be accepted without checking its signature; by default every response
        /// is verified against SignatureSeed.
        /// </summary>
        public GameRequest IgnoreResponseSignature()
        {
            SignatureVerificationOnResponseDisabled = true;
            return this;
        }

        protected virtual void OnSending()
        {
        }

        /// <summary>
        /// Can be called more than once (e.g. on retries); _built ensures headers, body and query
        /// are added only once, since adding them again would duplicate headers or append a second
        /// query string.
        /// </summary>
        protected sealed override void OnPreBuildWebRequest()
        {
            AppModel.Debug.CommandProcess();
            if (_built)
            {
                return;
            }
            // Subclasses may set Json here, so it must run before the signature is computed from
            // Json.
            OnSending();
            if (HttpMethod == "POST")
            {
                InitPost();
            }
            else
            {
                InitGet();
            }
            _built = true;
        }

        private void InitPost()
        {
            GameServerSettings gameServer = AppModel.Settings.GameServer;
            GameServerCredentials credentials = gameServer.Credentials;
            HttpHeaders.Add("client-ver", credentials.ClientVersion);
            HttpHeaders.Add("server-method", ServerMethod);
            HttpHeaders.Add("locale-name", credentials.Locale);
            HttpHeaders.Add("client-type", GetClientType());
            // The seed is the method name followed by the user id and auth key when present;
            // session id and auth seed are sent but not signed. The same seed is kept to verify
            // the reply.
            var signatureSeed = new StringBuilder(ServerMethod);
            if (!string.IsNullOrEmpty(credentials.SessionId))
            {
                HttpHeaders.Add("signin-session", credentials.SessionId);
            }
            if (!string.IsNullOrEmpty(credentials.UserSocialId))
            {
                HttpHeaders.Add("signin-userId", credentials.UserSocialId);
                signatureSeed.Append(credentials.UserSocialId);
            }
            if (!string.IsNullOrEmpty(credentials.AuthKey))
            {
                HttpHeaders.Add("signin-authKey", credentials.AuthKey);
                signatureSeed.Append(credentials.AuthKey);
            }
            if (!string.IsNullOrEmpty(credentials.AuthSeed))
            {
                HttpHeaders.Add("signin-authSeed", credentials.AuthSeed);
            }
            SignatureSeed = signatureSeed.ToString();
            HttpHeaders.Add("sign-code", SignatureUtils.GenerateRequestSignature(Json, SignatureSeed));
            // The body must be the exact Json that was signed.
            SetHttpBody(Json);
        }

        private void InitGet()
        {
            GameServerSettings gameServer = AppModel.Settings.GameServer;
            GameServerCredentials credentials = gameServer.Credentials;
            // GET carries the same fields as the POST headers, but in the query string.
            var query = new StringBuilder()
                .Append("ver=").Append(credentials.ClientVersion)
                .Append("&method=").Append(ServerMethod)
                .Append("&locale=").Append(credentials.Locale)
                .Append("&type=").Append(GetClientType());
            var signatureSeed = new StringBuilder(ServerMethod);
            if (!string.IsNullOrEmpty(credentials.UserSocialId))
            {
                query.Append("&uid=").Append(credentials.UserSocialId);
                signatureSeed.Append(credentials.UserSocialId);
            }
            if (!string.IsNullOrEmpty(credentials.AuthKey))
            {
                query.Append("&auth=").Append(credentials.AuthKey);
                signatureSeed.Append(credentials.AuthKey);
            }
            if (!string.IsNullOrEmpty(credentials.AuthSeed))
            {
                query.Append("&seed=").Append(credentials.AuthSeed);
            }
            SignatureSeed = signatureSeed.ToString();
            query.Append("&sign=").Append(SignatureUtils.GenerateRequestSignature(Json, SignatureSeed));
            // Data is escaped, and it is omitted when Json is null or empty; the signature is
            // still computed over Json.
            if (!string.IsNullOrEmpty(Json))
            {
                query.Append("&data=").Append(Uri.EscapeDataString(Json));
            }
            // Assumes Url has no query yet; _built prevents a second append.
            Url = Url + "?" + query;
        }

        public static string GetClientType()
        {
            return ClientType.Mobile.ToString();
        }
    }
}
