/*
 * Wire types for chat updates: a room id with its new messages, each message, and the details of
 * system events. Short JSON keys map the fields.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Chat.Data
{
    public class ChatRoomUpdate
    {
        [Json("r")]
        public string RoomId;
        [Json("m")]
        public List<ChatMessage> Messages;
    }

    public class ChatMessage
    {
        /// <summary>
        /// ChatRoom.AddMessages compares this with a clear marker's Id to decide which messages to
        /// remove.
        /// </summary>
        [Json("i")]
        public long Id;
        /// <summary>
        /// Used by ChatRoom to place administrative messages in time order.
        /// </summary>
        [Json("t")]
        public DateTime Time;
        [Json("u")]
        public long UserId;
        [Json("s")]
        public int UserSegmentId;
        [Json("n")]
        public string UserName;
        [Json("m")]
        public string Text;
        /// <summary>
        /// Marks a message after which earlier history is removed by ChatRoom.AddMessages.
        /// </summary>
        [Json("c")]
        public bool ClearRoom;
        /// <summary>
        /// Null for ordinary text; the administrative merge in ChatRoom reads Type from it without
        /// a null check.
        /// </summary>
        [Json("d")]
        public AdministrativeChatMessage AdministrativeMessage;
        /// <summary>
        /// Kept on the client only and true by default; the administrative merge sets it to false
        /// when asked to mark messages unread. Being volatile makes each write visible to reads on
        /// other threads.
        /// </summary>
        [JsonSkip]
        public volatile bool IsRead = true;
    }

    public class AdministrativeChatMessage
    {
        [Json("t")]
        public AdministrativeChatMessageType Type;
        [Json("u")]
        public long? UserId;
        [Json("g")]
        public MapPos UserPos;
        [Json("a")]
        public long? AllianceA;
        [Json("b")]
        public long? AllianceB;
        [Json("z")]
        public string AllianceNameA;
        [Json("x")]
        public string AllianceNameB;
        [Json("i")]
        public long? TowerId;
        [Json("n")]
        public int? TowerNumber;
        [Json("l")]
        public int? TowerLevel;
        [Json("p")]
        public MapPos TowerPos;
        [Json("c")]
        public AllianceAchievementTypeId? AchievementTypeId;
        [Json("h")]
        public long? AchievementLevel;
        [Json("d")]
        public DateTime Time;
        [Json("s")]
        public long? Points;
        [Json("f")]
        public string Name;
        [Json("m")]
        public DateTime? BannedUntil;
        [Json("j")]
        public string BanReason;
    }
}
