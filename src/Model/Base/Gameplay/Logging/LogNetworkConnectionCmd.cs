/*
 * Logs a network connection to the game server, sent as coming from the mid-session screen along
 * with the app id and any Facebook id. Both the success and the fault handlers are empty, so the
 * outcome changes nothing here.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Logging
{
    public class LogNetworkConnectionCmd : GameCmdNoResult<NetworkConnectionDto>
    {
        public LogNetworkConnectionCmd(NetworkId network)
        {
            var cmdName = "LogNetworkConnection";
            var dto = new NetworkConnectionDto();

            dto.AppId = BuildSettings.ApplicationId;
            dto.From = FromId.MidSessionScreen;
            dto.NetworkId = network;
            dto.FacebookId = GetFacebookId();

            Init(cmdName, dto);
        }

        protected override void OnOk()
        {
        }
        /// <summary>
        /// Faults are ignored here, just as success is.
        /// </summary>
        protected override void OnError(FaultDto faultDto)
        {
        }

        private string GetFacebookId()
        {
            var id = AppModel.Social.Facebook.UserId;
            // An empty Facebook id is sent as null rather than as an empty string.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            return id;
        }
    }

    public class NetworkConnectionDto
    {
        [JsonAttribute("a")]
        public long AppId;

        [JsonAttribute("f")]
        public FromId From;

        /// <summary>
        /// Not set by this command, so it stays null.
        /// </summary>
        [JsonAttribute("o")]
        public long? RunOverSocialUserId;

        [JsonAttribute("n")]
        public NetworkId NetworkId;

        [JsonAttribute("k")]
        public string FacebookId;
    }
}
