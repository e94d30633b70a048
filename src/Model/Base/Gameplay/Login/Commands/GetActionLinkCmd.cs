/*
 * Asks the auth server for a link for one LinkAction in the user's locale and exposes the result
 * as Link after success. Error popups are allowed.
 */
namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class GetActionLinkCmd : BaseAuthExtCmd<GetActionLinkCmd.Input, string>
    {
        public GetActionLinkCmd(LinkAction action) : base("GetActionLinkExt", true)
        {
            // Uses the locale from the game-server credentials once they exist, and the device
            // locale otherwise.
            var locale = AppModel.Settings.GameServer.Credentials == null
                             ? AppModel.Settings.Device.DeviceLocale
                             : AppModel.Settings.GameServer.Credentials.Locale
                             ;

            var input = new Input();
            input.Action = action;
            input.Locale = locale;

            Init(input);
        }

        /// <summary>
        /// Null until the command completes successfully.
        /// </summary>
        public string Link { get; private set; }

        protected override void OnOk(Input input, string output)
        {
            Link = output;
        }

        #region Nested types

        public class Input
        {
            [Json.Json("a")]
            public LinkAction Action;
            [Json.Json("c")]
            public string Locale;
        }

        /// <summary>
        /// The explicit values fix each member's number regardless of declaration order.
        /// </summary>
        public enum LinkAction
        {
            ChangePassword = 0x01,
            ChangeEmail = 0x02,
            ForgotPassword = 0x03,
            InviteUser = 0x04,
        }

        #endregion
    }
}
