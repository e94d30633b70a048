/*
 * Asks the auth server for a link for an account action such as a password or email change,
 * returned as a plain string. The request carries app id, action, current credentials and a
 * locale, and OnOk copies the response string into Link.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Network.AuthServer;

namespace Assets.Model.Base.Gameplay.Login
{
    public class GetActionLinkCmd : AuthCmd<GetActionLinkCmd.Input, string>
    {
        public enum LinkAction
        {
            ChangePassword = 1,
            ChangeEmail = 2,
            ForgotPassword = 3,
            InviteUser = 4,
        }

        #region BaseRegion
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GetActionLinkCmd(LinkAction action)
        {
            // The game server's locale is preferred; the device locale is used only when no game
            // server credentials exist yet.
            GameServerCredentials gameServerCredentials = AppModel.Settings.GameServer.Credentials;
            string locale = gameServerCredentials != null
                ? gameServerCredentials.Locale
                : AppModel.Settings.Device.DeviceLocale;

            Input input = new Input
            {
                AppId = BuildSettings.ApplicationId,
                Action = action,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                Locale = locale
            };

            Init("GetActionLink", input);
        }
        #endregion

        protected override bool OnStarting()
        {
            Log.InfoFormat("GetActionLinkCmd: {0}", Request.Dto.Action);
            return false;
        }

        
        protected override void OnOk()
        {
            this.Link = Response.Dto;
            Log.InfoFormat("GetActionLinkCmd: Result link = {0}", Link);
        }

        /// <summary>
        /// Null until OnOk runs.
        /// </summary>
        public string Link { get; private set; }

        public class Input
        {
            [Json.Json("a")]  public LinkAction Action;
            [Json.Json("g")]  public int AppId;
            [Json.Json("i")]  public AuthServerUserCredentials Credentials;
            [Json.Json("c")]  public string Locale;
        }
    }
}
