/*
 * Registers an email and password for the current auth account. The request reuses the social id
 * and security key of the current credentials, so those credentials must exist before
 * construction. The password is sent as the result of SignatureUtils.GetMd5Hash, not as typed.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Utils;

namespace Assets.Model.Base.Gameplay.Login
{
    public class CreateGlobalUserCmd : AuthCmd<CreateGlobalUserCmd.Input, Void>
    {
        #region BaseRegion

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CreateGlobalUserCmd(string email, string pass)
        {
            Input input = new Input
            {
                SocialId = AppModel.Settings.AuthServer.Credentials.SocialId,
                AuthSecurityKey = AppModel.Settings.AuthServer.Credentials.AuthSecurityKey,
                Email = email,
                Password = SignatureUtils.GetMd5Hash(pass)
            };

            Init("CreateGlobalUser", input);
        }

        #endregion

        protected override bool OnStarting()
        {
            Log.InfoFormat("CreateGlobalUser: {0}", Request.Dto.SocialId);
            return false;
        }

        /// <summary>
        /// The output type is Void, so the stored credentials are updated from the request that was
        /// sent; a registration and a network connection are then logged.
        /// </summary>
        protected override void OnOk()
        {
            AppModel.Settings.AuthServer.Credentials.Update(Request.Dto);
            AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("plid");
            new LogNetworkConnectionCmd(NetworkId.Braredex).Execute();
        }

        #region BaseClasses

        public class Input
        {
            [Json.Json("i")] public long? SocialId;
            [Json.Json("n")] public string AuthSecurityKey;

            [Json.Json("e")] public string Email;
            [Json.Json("p")] public string Password;
        }

        #endregion
    }
}
