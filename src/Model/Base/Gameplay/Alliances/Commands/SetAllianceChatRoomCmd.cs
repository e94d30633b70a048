/*
 * Sets an alliance chat room's name and the ranks allowed in it. The room data is built once in
 * the constructor. The same object is sent to the server and, after success, stored in the local
 * alliance chat under the room id.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class SetAllianceChatRoomCmd : AllianceCmd<SetAllianceChatRoomCmd.Input>
    {
        private readonly AllianceChatRoomId _roomId;
        /// <summary>
        /// Shared by the request Input and OnOkPartial, so the local copy matches what was sent.
        /// </summary>
        private readonly AllianceChatRoomData _room;

        public SetAllianceChatRoomCmd(AllianceChatRoomId roomId, string name, IEnumerable<AllianceMemberRankId> allowedRanks)
        {
            _roomId = roomId;
            _room = new AllianceChatRoomData(name, allowedRanks);
            Init("AllianceManager.SetChatRoom", new Input { RoomId = _roomId, Room = _room });
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext u = AppModel.EditUser())
            {
                u.Alliance.Chat.SetRoom(_roomId, _room);
            }
        }

        public class Input
        {
            [Json("r")]
            public AllianceChatRoomId RoomId;

            [Json("s")]
            public AllianceChatRoomData Room;
        }
    }
}
