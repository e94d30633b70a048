/*
 * Removes a custom alliance chat room on the server, then from the alliance data and from the chat
 * model. The alliance id is read inside the edit context, and the chat model is updated after that
 * context is disposed. If the user has no alliance, neither local removal runs.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class RemoveAllianceChatRoomCmd : AllianceCmd<RemoveAllianceChatRoomCmd.Input>
    {
        private readonly AllianceChatRoomId _roomId;

        public RemoveAllianceChatRoomCmd(AllianceChatRoomId roomId)
        {
            _roomId = roomId;
            Init("AllianceManager.RemoveChatRoom", new Input { RoomId = roomId });
        }

        protected override void OnOkPartial()
        {
            long allianceId;
            string chatRoomId;

            using (UserEditContext u = AppModel.EditUser())
            {
                if (!u.Alliance.UserAllianceId.HasValue)
                {
                    return;
                }

                allianceId = u.Alliance.UserAllianceId.Value;
                u.Alliance.Chat.RemoveRoom(_roomId);
            }

            // The chat model keys the room by an id built from the alliance id and the room id.
            chatRoomId = AppModel.Chat.GetCustomAllianceRoomId(allianceId, _roomId);
            AppModel.Chat.RemoveRoom(chatRoomId);
        }

        public class Input
        {
            [Json("r")]
            public AllianceChatRoomId RoomId;
        }
    }
}
