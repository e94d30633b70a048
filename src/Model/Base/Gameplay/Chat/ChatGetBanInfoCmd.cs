/*
 * Command that asks the server for ban info on several chat rooms and passes the answer to the
 * chat manager. OnStarting checks the chat manager's cached info for each room. It returns false
 * as soon as one room has no entry, or one older than ChatManager.BanInfoTimeout, and true
 * otherwise.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Chat
{
    public class ChatGetBanInfoCmd : GameCmd<ChatGetBanInfoCmd.Input, ChatGetBanInfoCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("r")]
            public string[] RoomIds;
        }

        public class Output
        {
            [JsonAttribute("r")]
            public Dictionary<string, BanRoomInfo> RoomsInfo;
        }

        private readonly string[] _roomIds;

        public ChatGetBanInfoCmd(string[] roomIds)
        {
            _roomIds = roomIds;
            const string cmdName = "GetBanInfo";
            var input = new Input
                {
                    RoomIds = roomIds
                };
            Init(cmdName, input);
        }

        protected override bool OnStarting()
        {
            foreach (var roomId in _roomIds)
            {
                var roomInfo = AppModel.Chat.GetBanInfo(roomId);
                // Age is measured from AddedTime, set when the info object was built: an entry
                // added 300 seconds ago is stale under a 240-second timeout.
                if (roomInfo == null || roomInfo.AddedTime + ChatManager.BanInfoTimeout < AppModel.ServerTime.UtcNow)
                {
                    return false;
                }
            }
            // An empty room list passes the loop untouched and gives true.
            return true;
        }

        protected override void OnOk(Output result)
        {
            // A null result leaves the cached ban info unchanged.
            if (result == null)
            {
                return;
            }

            AppModel.Chat.UpdateBanInfos(result.RoomsInfo);
        }
    }
}
