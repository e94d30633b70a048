using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Registers this device's push token with the auth server; there is no result payload.
    /// </summary>
    public class SetDeviceTokenAuthCmd : AuthCmd<SetDeviceTokenAuthCmd.Input, Void>
    {
        public class Input
        {
            [Json("g")]
            public int AppId;
            [Json("i")]
            public AuthServerUserCredentials UserCredentials;
            [Json("d")]
            public DeviceOSId DeviceType;
            [Json("t")]
            public string DeviceToken;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SetDeviceTokenAuthCmd(string token)
        {
            // Device type and credentials are taken from settings at construction time, so build
            // the command only after they are set.
            Input input = new Input
            {
                AppId = Assets.Dependencies.Build.BuildSettings.ApplicationId,
                DeviceType = AppModel.Settings.Device.DeviceType,
                DeviceToken = token,
                UserCredentials = AppModel.Settings.AuthServer.Credentials,
            };

            Init("SetDeviceToken", input);
        }

        protected override bool OnStarting()
        {
            // Only adds logging; the base start behaviour is chosen by the returned value.
            Log.InfoFormat("Sending token: {0}", Request.Dto.DeviceToken);
            return false;
        }

        protected override void OnOk()
        {
            Log.Info("Token successfully sent");
        }

        protected override void OnError(FaultDto faultDto)
        {
            // Unlike the game-server commands, this logs every error, explicit aborts included.
            Log.WarnFormat("{0}: ERROR, FaultDto - {1}", Request.Tag, Response.FaultDto.ToString());
        }
    }
}
