/*
 * Holds one conversation; LastMessage is the newest only after SortMessages, and UnreadCount
 * changes only when UpdateCounters runs.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// The private messages exchanged with one user, oldest first; UnreadCount counts the unread
    /// ones that user sent.
    /// </summary>
    public class MessageDialog
    {
        public readonly long UserId;
        public readonly List<Message> Messages = new List<Message>();

        public MessageDialog(long withUserId)
        {
            UserId = withUserId;
        }

        public int UnreadCount { get; private set; }

        public Message LastMessage
        {
            get { return Messages.Count == 0 ? null : Messages[Messages.Count - 1]; }
        }

        public void UpdateCounters()
        {
            // Only unread messages from the partner count, so the player's own sent messages never
            // add to it.
            UnreadCount = Messages.Count(m => !m.Header.IsRead && m.Body.UserIdFrom == UserId);
        }

        public void SortMessages()
        {
            var sorted = Messages.OrderBy(m => m.Body.Time).ThenBy(m => m.Header.Id).ToList();
            // Messages is readonly, so the sorted order is copied back into the same list.
            Messages.Clear();
            Messages.AddRange(sorted);
        }
    }
}
