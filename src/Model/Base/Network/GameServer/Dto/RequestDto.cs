/*
 * Common body of game server requests. It holds the client's known user revision, server time,
 * quest ids and last message id, along with pending message actions, favorites, settings changes,
 * session timing and clicked buildings. The generic form adds a typed payload under "o".
 */
using System;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Users.Data;
using Json;

namespace Assets.Model.Base.Network.GameServer.Dto
{
    public class RequestDto
    {
        [Json("r")] public long KnownUserRevision;
        [Json("t")] public DateTime KnownServerTime;
        [Json("q")] public System.Collections.Generic.List<int> KnownQuestIds;
        [Json("km")] public long? LastKnownMessageId;
        [Json("n")] public RefreshRequestsDto RefreshRequests;
        /// <summary>
        /// Typed as IEnumerable, so any sequence of ids can be assigned without copying into a list
        /// first.
        /// </summary>
        [Json("z")] public System.Collections.Generic.IEnumerable<long> MessagesRemoveIds;
        [Json("m")] public System.Collections.Generic.IEnumerable<long> MessagesMarkAsReadIds;
        [Json("y")] public System.Collections.Generic.IEnumerable<int> GlobalMessagesMarkAsReadIds;

        [Json("k")] public FavoriteUser[] FavoriteUsers;
        [Json("s")] public UserGameSettings UpdatedSettings;
        [Json("w")] public UserChatSettings UpdatedChatSettings;

        [Json("u")] public DateTime? CurrentUserSessionStartTime;
        [Json("g")] public long? CurrentUserSessionInGameTimeMs;

        [Json("e")] public System.Collections.Generic.List<ClickedBuildingInfo> ClickedResourceBuildingIds;

        [Json("j")] public bool IsForceRefresh;

        /// <summary>
        /// Asks the server for extra refreshed data; RefreshKnownUserNotes is its only flag,
        /// answered in ResponseDto.RefreshResults.
        /// </summary>
        public class RefreshRequestsDto
        {
            [Json("n")] public bool RefreshKnownUserNotes;
        }
    }

    public class RequestDto<T> : RequestDto
    {
        [Json("o")] public T Value;
    }
}
