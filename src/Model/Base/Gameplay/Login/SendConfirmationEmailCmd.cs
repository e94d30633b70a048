using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.AuthServer;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Asks the auth server to send a confirmation email; the returned string is not used.
    /// </summary>
    public class SendConfirmationEmailCmd : AuthCmd<SendConfirmationEmailCmd.Input, string>
    {
        public class Input
        {
            [Json("g")]
            public int AppId;
            [Json("i")]
            public AuthServerUserCredentials Credentials;
            [Json("c")]
            public string Locale;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SendConfirmationEmailCmd()
        {
            // Uses the game-server credentials' locale when those credentials exist, otherwise the
            // device locale.
            string locale = AppModel.Settings.GameServer.Credentials != null ? AppModel.Settings.GameServer.Credentials.Locale : AppModel.Settings.Device.DeviceLocale;

            // All values are read when the command is constructed, not when it is sent.
            Input input = new Input
            {
                AppId = Assets.Dependencies.Build.BuildSettings.ApplicationId,
                Credentials = AppModel.Settings.AuthServer.Credentials,
                Locale = locale
            };

            Init("SendConfirmationEmail", input);
        }

        protected override void OnOk()
        {
            Log.Info("SendConfirmationEmailCmd: Email successfully sent!");
        }
    }
}
