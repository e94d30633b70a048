using System;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Bans a user from one alliance chat room for a span of time; the client copy changes only
    /// once the server accepts.
    /// </summary>
    public class AllianceChatBanUserCmd : AllianceCmd<AllianceChatBanUserCmd.Input>
    {
        public AllianceChatBanUserCmd(long userId, AllianceChatRoomId roomId, TimeSpan bannedTime)
        {
            Init("AllianceManager.ChatBanUser",
                new Input
                {
                    UserId = userId,
                    Time = bannedTime,
                    RoomId = roomId,
                });
        }

        protected override void OnOkPartial()
        {
            // The ban reuses the sent input, because the server returns nothing.
            var request = Request.Value;
            using(var user = AppModel.EditUser())
            {
                user.Alliance.Chat.AddChatBan(request.UserId, request.RoomId, request.Time);
            }
        }

        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;
            [JsonAttribute("t")]
            public TimeSpan Time;
            [JsonAttribute("r")]
            public AllianceChatRoomId RoomId;
        }
    }
}
