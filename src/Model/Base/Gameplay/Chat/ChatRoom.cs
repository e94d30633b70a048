/*
 * Keeps one chat room's message list, capped by count and kept in order. The constructor sets up
 * an empty list and then passes any initial batch through AddMessages. AddMessages appends server
 * batches, drops history up to the latest clear-room marker, and trims the oldest entries above
 * the cap. AddAdminMessages filters administrative messages through IsShow against the user's
 * settings, inserts them by time when the room already holds messages, and then queues the
 * unread-updated event. The radio flag is computed once at construction and picks which group of
 * settings applies.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Chat.Data;

namespace Assets.Model.Base.Gameplay.Chat
{
    public class ChatRoom
    {
        private readonly bool _isRadioRoom;
        private readonly int _maxMessages;

        public ChatRoom(string roomId, int maxMessages, List<ChatMessage> messages = null)
        {
            RoomId = roomId;
            Messages = new List<ChatMessage>();
            // Resolved once and stored readonly, so IsShow keeps using the radio or alliance
            // settings chosen here for the life of this room.
            _isRadioRoom = AppModel.Chat.IsRadioRoom(RoomId);
            _maxMessages = maxMessages;
            // Must run after _maxMessages is assigned, because trimming reads the cap; with a cap
            // still at zero every initial message would be removed.
            AddMessages(messages);
        }

        public string RoomId { get; private set; }
        public List<ChatMessage> Messages { get; private set; }

        public void AddMessages(IEnumerable<ChatMessage> messages)
        {
            if (messages == null)
                return;
            Messages.AddRange(messages);
            // Takes the clear marker that is last by list position, so with several markers only
            // the newest one counts.
            var message = Messages.FindLast(m => m.ClearRoom);
            if (message != null)
                Messages.RemoveAll(m => m.Id <= message.Id && message.AdministrativeMessage == null);
            // Drops the oldest entries by position. For example, 105 messages with a cap of 100
            // give removeCount 5, and indices 0 to 4 are removed.
            var removeCount = Messages.Count - _maxMessages;
            if (removeCount > 0)
                Messages.RemoveRange(0, removeCount);
        }

        public void AddAdminMessages(List<ChatMessage> adminMessages, UserChatSettings settings, bool markAsUnread)
        {
            if (Messages.Count > 0)
                AddApplySort(adminMessages, settings, markAsUnread);
            else
                foreach (var message in adminMessages)
                {
                    // Each message passed here must carry a non-null AdministrativeMessage,
                    // otherwise reading Type throws.
                    if (!IsShow(message.AdministrativeMessage.Type, settings))
                        continue;
                    if (markAsUnread)
                        message.IsRead = false;
                    Messages.Add(message);
                }
            // Queued even when every message was filtered out.
            AppModel.Chat.OnUnreadUpdated.Enqueue();
        }

        /// <summary>
        /// Walks the updates from last to first and scans the existing list backwards for the
        /// newest message whose Time is not after the new one, then inserts just after it. For
        /// example, with times 10, 20, 30, a message at 25 stops at 20 and lands at index 2. A
        /// message at 5 finds no match, keeps isLast true, and goes to index 0.
        /// </summary>
        private void AddApplySort(List<ChatMessage> updateMessages, UserChatSettings settings, bool markAsUnread)
        {
            for (var i = updateMessages.Count - 1; i >= 0; i--)
            {
                var message = updateMessages[i];
                if (!IsShow(message.AdministrativeMessage.Type, settings))
                    continue;
                var index = Messages.Count - 1;
                var isLast = true;
                for (var j = index; j >= 0; j--)
                {
                    index = j;
                    // Using >= places a message after any existing message with an equal time.
                    if (message.Time >= Messages[j].Time)
                    {
                        isLast = false;
                        break;
                    }
                }
                if (markAsUnread)
                    message.IsRead = false;
                Messages.Insert(index + (isLast ? 0 : 1), message);
            }
        }

        private bool IsShow(AdministrativeChatMessageType type, UserChatSettings settings)
        {
            // With no settings every message is shown.
            if (settings == null)
                return true;
            switch (type)
            {
                case AdministrativeChatMessageType.EnemyRequestAccepted:
                case AdministrativeChatMessageType.WarRequestAccepted:
                case AdministrativeChatMessageType.WarRequestDeclined:
                case AdministrativeChatMessageType.WarCanceled:
                    return _isRadioRoom ? settings.RadioDiplomaticRelations : settings.AllianceDiplomaticRelations;
                case AdministrativeChatMessageType.TowerOccuppied:
                case AdministrativeChatMessageType.TowerUpgraded:
                    return _isRadioRoom ? settings.RadioTowerActions: settings.AllianceTowerActions;
                case AdministrativeChatMessageType.ArtifactMinesAdded:
                case AdministrativeChatMessageType.ResourceMinesAdded:
                    return _isRadioRoom ? settings.RadioMinesAdded: settings.AllianceMinesAdded;
                case AdministrativeChatMessageType.TowersAdded:
                    return _isRadioRoom ? settings.RadioTowersAdded : settings.AllianceTowersAdded;
                case AdministrativeChatMessageType.WeeklyRatingUpdated:
                    return _isRadioRoom ? settings.RadioWeeklyRatings : settings.AllianceWeeklyRatings;
                // Plain user messages ignore the toggles.
                case AdministrativeChatMessageType.UserMessage:
                    return true;
                case AdministrativeChatMessageType.AllianceAchivementReceived:
                    return _isRadioRoom ? settings.RadioAchievements : settings.AllianceAchievements;
            }
            // Types not listed above are always shown.
            return true;
        }
    }
}
