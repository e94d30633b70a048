/*
 * Sends the login request to the auth server and, on a full answer, stores the returned
 * credentials locally and in the cloud. The constructor collects app id, device locale, saved
 * client data, device data, current credentials and optional Facebook credentials into Input
 * before Init. OnOk updates the auth settings from Output and reads the updated credentials back.
 * It saves them under Guest or Authorized unless forceLogin was set, then pushes them to the front
 * of the saved client data. A partial answer, flagged by a hint in Output, changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class AuthenticateCmd : AuthCmd<AuthenticateCmd.Input, AuthenticateCmd.Output>
    {
        #region Base

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly Regex EmailRegex = new Regex(@"^(.+\@.+\..+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Accepts an empty string, or 6 to 40 printable ASCII characters from ! to ~ (so no
        /// space), with a lookahead that rejects any double quote, single quote, &lt; or &gt;;
        /// "secret1" matches, "abc" does not.
        /// </summary>
        public static readonly Regex PasswordRegex =
            new Regex(@"^((?!.*[\u0022\u0027\u003C\u003E])[\u0021-\u007E]{6,40})?$", RegexOptions.Compiled);

        public AuthenticateCmd(FacebookCredentials fbCredentials = null, bool forceLogin = false,
            string knownManifestCache = null)
        {
            // LoadClientData returns null after a failed read; PushCredentialsToClientData in OnOk
            // replaces a null with a fresh ClientData.
            Input input = new Input
            {
                AppId = BuildSettings.ApplicationId,

                Locale = AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName,

                ClientData = AuthenticateUtils.LoadClientData(),
                DeviceData = AppModel.Settings.Device,
                UserCredentials = AppModel.Settings.AuthServer.Credentials,
                IsTokenSetted = !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken),

                FacebookCredentials = fbCredentials,

                KnownManifestHash = knownManifestCache
            };

            _forceLogin = forceLogin;

            Init("Authenticate", input);
        }

        #endregion


        protected override bool OnStarting()
        {
            Log.InfoFormat("Authenticate by {0}", Request.Url);
            return false;
        }

        protected override void OnOk()
        {
            // A partial response leaves settings and saved data untouched; SocialData and Clusters
            // are null then.
            if (Response.Dto.IsPartialResponse)
                return;

            AppModel.Settings.AuthServer.Update(Response.Dto);

            // Read after Update so the saved copy reflects what the server just returned.
            AuthServerUserCredentials credentials = AppModel.Settings.AuthServer.Credentials;
            if (!_forceLogin)
            {
                AuthenticateUtils.AccountType account = credentials.IsGuest
                    ? AuthenticateUtils.AccountType.Guest
                    : AuthenticateUtils.AccountType.Authorized;

                AuthenticateUtils.SaveCredentials(account, credentials);
            }

            AuthenticateUtils.SaveClientData(
                AuthenticateUtils.PushCredentialsToClientData(Request.Dto.ClientData, credentials));
        }

        protected override void OnError(FaultDto faultDto)
        {
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Request.Tag, Response.FaultDto);
        }

        /// <summary>
        /// When true, OnOk does not write this login's credentials to the Guest or Authorized slot,
        /// though client data is still saved.
        /// </summary>
        private readonly bool _forceLogin;

        public class Input
        {
            [Json("g")] public int AppId;

            [Json("i")] public AuthServerUserCredentials UserCredentials;

            [Json("l")] public string Locale;

            [Json("d")] public ClientData ClientData;
            [Json("dd")] public DeviceData DeviceData;

            /// <summary>
            /// JsonSkip keeps this flag out of the request body; it only records whether a push
            /// token exists.
            /// </summary>
            [JsonSkip] public bool IsTokenSetted;

            [Json("fb")] public FacebookCredentials FacebookCredentials; // null if user not using Facebook.

            [Json("kh")] public string KnownManifestHash;
        }

        public class NotificationOptions
        {
            [Json("t")] public string PushNotificationsToken;
        }

        public class AuthenticationHint
        {
            [Json("e")] public string Email;
        }

        public class Output
        {
            [Json("i")] public long SocialId;

            [Json("sd")] public UserSocialData SocialData; // Null after partial authentication

            [Json("c")] public int CurrentClusterId;
            [Json("gc")] public List<GameCluster> Clusters; // Null after partial authentication

            [Json("a")] public string GameAuthKey;
            [Json("s")] public string GameAuthSeed;
            [Json("n")] public string AuthSecurityKey;
            [Json("as")] public AuthenticationScheme AuthScheme;

            /// <summary>
            /// Hash of current bundles manifest. Use this value to avoid additional GetManifest request. 
            /// </summary>
            [Json("bm")] public Manifest BundleManifest; //Map<bundleName, bundleUrlHash>

            [Json("nm")] public ManifestDto BundleManifestDto;

            [Json("h")] public AuthenticationHint PartialAuthenticationHint;

            [Json("lcn")] public NetworkConnectionDto NetworkConnectionDto;


            /// <summary>
            /// True whenever the server sent an authentication hint, which makes OnOk skip all
            /// saving.
            /// </summary>
            public bool IsPartialResponse
            {
                get { return PartialAuthenticationHint != null; }
            }
        }
    }
}
