/*
 * Links the current user to a global account by email and password, and can create a new account.
 * The request carries the result of SignatureUtils.GetMd5Hash(password) instead of the password as
 * typed. On success it stores whether the account is confirmed, logs a completed registration to
 * Facebook tracking and starts a network connection log command. Error popups are allowed.
 */
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Network.GameServer.Utils;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class ConnectToGlobalIdCmd : BaseAuthExtCmd<ConnectToGlobalIdCmd.Input, ConnectToGlobalIdCmd.Output>
    {
        public ConnectToGlobalIdCmd(string email, string password, bool createNew)
            : base("ConnectToGlobalId", true)
        {
            var input = new Input();
            input.CreateNewAccount = createNew;
            input.GlobalCredentials = new GlobalAuthCredentials(email, SignatureUtils.GetMd5Hash(password));

            Init(input);
        }

        protected override void OnOk(Input input, Output output)
        {
            AppModel.Settings.SocialUser.Data.IsApproved = output.Confirmed;
            AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("plid");

            // Started without waiting; this command does not observe its outcome.
            new LogNetworkConnectionCmd(NetworkId.Braredex).Execute();
        }

        #region Nested types

        public class Input
        {
            [Json.Json("n")]
            public bool CreateNewAccount;

            [Json.Json("c")]
            public GlobalAuthCredentials GlobalCredentials;
        }

        public class Output
        {
            [Json.Json("c")]
            public bool Confirmed;
        }

        #endregion
    }
}
