using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Lifts a chat ban in one room; the local ban list changes only once the server accepts.
    /// </summary>
    public class AllianceChatUnbanUserCmd : AllianceCmd<AllianceChatUnbanUserCmd.Input>
    {
        public AllianceChatUnbanUserCmd(long userId, AllianceChatRoomId roomId)
        {
            Init("AllianceManager.ChatUnbanUser",
                new Input
                {
                    UserId = userId,
                    RoomId = roomId,
                });
        }

        protected override void OnOkPartial()
        {
            // Removal uses the sent input, because the server returns nothing.
            var request = Request.Value;
            using(var user = AppModel.EditUser())
            {
                user.Alliance.Chat.RemoveChatBan(request.UserId, request.RoomId);
            }
        }

        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;
            [JsonAttribute("r")]
            public AllianceChatRoomId RoomId;
        }
    }
}
