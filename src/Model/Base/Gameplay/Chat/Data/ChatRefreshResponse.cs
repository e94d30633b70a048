/*
 * Server reply to a chat poll: the session id, the newest known message id, and per-room lists of
 * new messages.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Chat.Data
{
    public class ChatRefreshResponse
    {
        [Json("s")]
        public long SessionId;
        [Json("i")]
        public long KnownMessageId;
        [Json("r")]
        public List<ChatRoomUpdate> RoomUpdates;
    }
}
