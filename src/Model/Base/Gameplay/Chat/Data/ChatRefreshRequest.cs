/*
 * Request body for a chat poll: the session id, the last message id the client knows, and the
 * rooms to refresh. RoomIds starts as an empty list, not null.
 */
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Chat.Data
{
    public class ChatRefreshRequest
    {
        [Json("s")]
        public long SessionId;
        [Json("i")]
        public long KnownMessageId;
        [Json("r")]
        public List<string> RoomIds;

        public ChatRefreshRequest()
        {
            RoomIds = new List<string>();
        }
    }
}
