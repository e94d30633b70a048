/*
 * Message housekeeping request: the known user revision plus id lists of messages and
 * conversations to remove or mark as read. The generic form adds a typed payload under "o".
 */
using Assets.Model.Base.Gameplay.Users.Data;
using Json;

namespace Assets.Model.Base.Network.GameServer.Dto
{
    public class MessagesDto
    {
        [Json("r")] public long KnownUserRevision;
        [Json("z")] public System.Collections.Generic.List<long> MessagesRemoveIds;
        [Json("m")] public System.Collections.Generic.List<long> MessagesMarkAsReadIds;
        [Json("cr")] public System.Collections.Generic.List<long> ConversationsRemoveIds;
        [Json("mr")] public System.Collections.Generic.List<long> ConversationsMarkAsReadIds;
    }

    public class MessagesDto<T> : MessagesDto
    {
        [Json("o")] public T Value;
    }
}
