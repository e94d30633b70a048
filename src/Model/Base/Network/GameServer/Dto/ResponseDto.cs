/*
 * Common body of game server replies: refresh timeouts, updated quests and messages, user
 * revision, server time, normalization time, message counts per group and user game data. The
 * generic form adds a typed payload under "o".
 */
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Json;

namespace Assets.Model.Base.Network.GameServer.Dto
{
    public class ResponseDto
    {
        [Json("e")] public long RefreshTimeoutMs;
        [Json("f")] public long RefreshUserNoteTimeoutMs;

        [Json("r")] public RefreshResultsDto RefreshResults;
        [Json("q")] public System.Collections.Generic.List<Quest> Quests;
        [Json("m")] public System.Collections.Generic.List<Message> Messages;
        [Json("v")] public long UserRevision;
        /// <summary>
        /// Starts at DateTime.MinValue, which is the value seen whenever the reply does not set it.
        /// </summary>
        [Json("t")] public System.DateTime ServerTime = System.DateTime.MinValue;
        [Json("n")] public System.DateTime? UserNormalizationTime;

        [Json("s")] public System.Collections.Generic.List<GroupCounter> MessagesCountByGroup;

        [Json("g")] public UserGameData UserGameData;

        public class RefreshResultsDto
        {
            /// <summary>
            /// Counterpart of RequestDto.RefreshRequests.RefreshKnownUserNotes.
            /// </summary>
            [Json("n")] public System.Collections.Generic.List<UserNote> UserNotes;
        }
    }

    public class ResponseDto<T> : ResponseDto
    {
        [Json("o")] public T Value;
    }
}
