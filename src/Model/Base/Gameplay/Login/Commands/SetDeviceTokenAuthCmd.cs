/*
 * Auth-server command that registers a device token along with the device OS type taken from app
 * settings.
 */
using Assets.Model.Base.Common.Settings;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class SetDeviceTokenAuthCmd : BaseAuthExtCmd<SetDeviceTokenAuthCmd.Input, Network.GameServer.Void>
    {
        /// <summary>
        /// The device type is read from settings when the command is constructed, not when it is
        /// sent.
        /// </summary>
        public SetDeviceTokenAuthCmd(string token) : base("SetDeviceTokenExt", false)
        {
            Init(new Input
                     {
                         DeviceType = AppModel.Settings.Device.DeviceType,
                         DeviceToken = token
                     });
        }
        public class Input
        {
            [Json("d")]
            public DeviceOSId DeviceType;
            [Json("t")]
            public string DeviceToken;
        }
    }
}
