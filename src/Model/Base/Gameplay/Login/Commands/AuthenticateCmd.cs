/*
 * Sends the extended authenticate request, built from the current explicit login, client data and
 * device settings, and on success marks the session authenticated. The base class runs the request
 * and any follow-up auth chain. OnOk acts only when the response carries a success payload and no
 * hint. It then updates the next Viber invitation time when details are present, clears the
 * explicit login and records the successful login.
 */
using System;
using System.Text.RegularExpressions;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Invitation;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class AuthenticateCmd : BaseAuthExtCmd<AuthenticateCmd.Input, AuthenticateCmd.Output>
    {
        public static readonly Regex EmailRegex = new Regex(@"^(.+\@.+\..+)?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches an empty string, or 6 to 40 printable ASCII characters excluding the double
        /// quote, apostrophe, &lt; and &gt;. IgnoreCase has no effect on these ranges.
        /// </summary>
        public static readonly Regex PasswordRegex = new Regex(@"^((?!.*[\u0022\u0027\u003C\u003E])[\u0021-\u007E]{6,40})?$", RegexOptions.IgnoreCase);

        public AuthenticateCmd() : base("AuthenticateExtended", false)
        {
            // Captured at construction, so it shows whether a push token existed when the request
            // was built, not when it completes.
            IsTokenSetted = !string.IsNullOrEmpty(AppModel.Settings.Device.PushNotificationsToken);

            var input = new Input();
            input.ExplicitLoginData = AppModel.Auth.ExplicitLogin;
            input.ClientData = AppModel.Auth.ClientData;
            input.DeviceData = AppModel.Settings.Device;

            Init(input);
        }

        public bool IsTokenSetted { get; private set; }

        protected override void OnOk(Input input, Output output)
        {
            // A response carrying a hint, or lacking a success payload, leaves the auth state
            // unchanged.
            if (output.Hint != null || output.Success == null)
                return;

            if (output.Success.Details != null)
            {
                AppModel.Social.Viber.NextInvitationAvaliable = output.Success.Details.NextInvitationAvaliableTime;
            }

            AppModel.Auth.IsAuthenticated = true;
            // Cleared so that later authenticate commands are built without these explicit
            // credentials.
            AppModel.Auth.ExplicitLogin = null;
            AppModel.Auth.AddSuccessfulLogin();
        }

        #region Nested types

        public class Input
        {
            [Json.Json("ld")]
            public ExplicitLoginData ExplicitLoginData;
            [Json.Json("d")]
            public ClientData ClientData;
            [Json.Json("dd")]
            public DeviceData DeviceData;
        }

        public class Output
        {
            [Json.Json("s")]
            public AuthenticateExtResultSuccessDto Success;
            [Json.Json("h")]
            public AuthenticateExtResultHintDto Hint;
        }

        public class AuthenticateExtResultSuccessDto
        {
            [Json.Json("sd")]
            public UserSocialData SocialData;

            [Json.Json("a")]
            public string GameAuthKey;
            [Json.Json("s")]
            public string GameAuthSeed;

            [Json.Json("i")]
            public InviterData Inviter;

            [Json.Json("ud")]
            public MobileUserDetails Details;

            [Json.Json("lcn")]
            public NetworkConnectionDto NetworkConnectionDto;
        }

        public class InviterData
        {
            [Json.Json("i")]
            public long InviterSocialId;
            [Json.Json("s")]
            public SocialInvitationNetworkId SocialInvitationNetworkId;
        }

        public class MobileUserDetails
        {
            [Json.Json("n")]
            public DateTime? NextInvitationAvaliableTime;
        }

        public class AuthenticateExtResultHintDto
        {
            [Json.Json("e")]
            public string Email;
        }
        #endregion
    }
}
