/*
 * Sends the auth server a log record with an optional user id and the device's advertising id.
 * Both handlers are empty, so neither success nor failure has any effect here.
 */
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Dependencies.Helpers;
using Json;

namespace Assets.Model.Base.Gameplay.Logging
{
    public class LogRequiredBunldesDownloadCmd : AuthCmd<LogRequiredBunldesDownloadCmd.Input, Void>
    {
        public LogRequiredBunldesDownloadCmd(long? userId)
        {
            var cmdName = "LogRequiredBunldesDownload";
            var input = new Input();

            // A null user id is passed through unchanged, since the field is nullable.
            input.UserId = userId;
            input.AdvertiserId = GetAdvertiserId();

            Init(cmdName, input);
        }

        protected override void OnOk()
        {
        }

        protected override void OnError(FaultDto faultDto)
        {
        }

        private string GetAdvertiserId()
        {
            string id = null;

            id = DeviceManager.RequestGoogleAdvertisingId();

            if (id != null)
            {
                // A null advertising id is sent as null; any other value is upper-cased first.
                id = id.ToUpper();
            }

            return id;
        }

        public class Input
        {
            [JsonAttribute("u")]
            public long? UserId;

            [JsonAttribute("i")]
            public string AdvertiserId;
        }
    }
}
