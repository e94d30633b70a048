/*
 * Links the current auth credentials to a Facebook account on the auth server. The constructor
 * turns an optional known social id string into reconnect data, sending none when
 * TryGetSocialIdFromString yields null. Unless the response carries an error, OnOk logs a
 * completed registration and a Facebook network connection. It then updates the cached social
 * user's Facebook id and, for reconnects only, its incognito mode.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Network.AuthServer;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ConnectFacebookCmd : AuthCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
    {
        public ConnectFacebookCmd(FacebookCredentials fbFacebookCredentials, string knownSocialId = null, bool incognitoMode = true)
        {
            long? knownId = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);
            Input input = new Input
            {
                AppId = BuildSettings.ApplicationId,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                FacebookCredentials = fbFacebookCredentials,
                IncognitoMode = incognitoMode,
                ReconnectData = knownId == null ? null : new FacebookAccountReconnectData
                {
                    KnownBoundUserId = (long)knownId
                }
            };
            Init("ConnnectToFacebook", input);
        }


        /// <summary>
        /// An error response skips the tracking calls as well as the local updates.
        /// </summary>
        protected override void OnOk()
        {
            if (Response.Dto.Error != null) //error handled in gameCmds by fault
            {
                return;
            }

            AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("fb");

            new LogNetworkConnectionCmd(NetworkId.Facebook).Execute();
            
            // Without a cached social user the tracking still happens but no local data changes.
            if (AppModel.Settings.SocialUser == null)
                return;

            AppModel.Settings.SocialUser.Data.FacebookId = Request.Dto.FacebookCredentials.UserId;
            // IncognitoMode is copied only when reconnect data was sent; on a first connect the
            // stored value stays as it was.
            if (Request.Dto.ReconnectData != null)
            {
                AppModel.Settings.SocialUser.Data.IncognitoMode = Request.Dto.IncognitoMode;
            }
        }
        
        public class Input
        {
            [Json.Json("g")] public int AppId;
            [Json.Json("i")] public AuthServerUserCredentials Credentials;
            [Json.Json("f")] public FacebookCredentials FacebookCredentials; // null if user not using Facebook.
            [Json.Json("r")] public FacebookAccountReconnectData ReconnectData; // activate, if this account already is not first
            [Json.Json("p")] public bool IncognitoMode; //!--NotNullAfter(reconnect),NullableBefore(reconnect)--!, default - true
        }

        public class ConnectFbAccountError
        {
            [Json.Json("i")] public long UserId;
            [Json.Json("c")] public int Code;
        }

        public class Output
        {
            [Json.Json("e")] public ConnectFbAccountError Error;
        }
    }
}
