using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.ProfanityFilter;

namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// The player's mailbox as the user data carries it (key "md"): every message, the blocked
    /// users and the next id for messages made on the client.
    /// </summary>
    public class UserMessageData : IUpdatable<UserMessageData>
    {
        [Json("m")] public List<Message> Messages = new List<Message>();
        [Json("b")] public List<long> BlackList = new List<long>();
        [Json("n")] public long NextMesssageId;

        /// <summary>
        /// Keeps the list instances, censors the incoming texts and rebuilds the dialogs.
        /// </summary>
        public void Update(UserEditContext user, UserMessageData other)
        {
            Messages.Clear();
            if (other.Messages != null)
                Messages.AddRange(other.Messages);
            foreach (var message in Messages)
                message.Body.Text = ProfanityManager.Censor(message.Body.Text);

            BlackList.Clear();
            if (other.BlackList != null)
                BlackList.AddRange(other.BlackList);

            NextMesssageId = other.NextMesssageId;

            user.Messages.Repository.Update(null, null);
            user.Messages.OnMessagesChanged.Enqueue();
            user.Messages.OnBlackListChanged.Enqueue();
        }

        public int CalcHash()
        {
            unchecked
            {
                var hash = NextMesssageId.GetHashCode();
                hash = hash * 397 ^ Messages.CalcHash(m => m.Header.Id.GetHashCode() * 2 + (m.Header.IsRead ? 1 : 0));
                hash = hash * 397 ^ BlackList.CalcHash();
                return hash;
            }
        }
    }
}
