/*
 * Stores each message of a server reply that the repository does not hold yet, censoring its text
 * first. Subclasses only give the method name and request data to Init; the added and changed
 * events fire once per reply, and only when something was stored.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.ProfanityFilter;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    /// <summary>
    /// A message command whose reply lists messages: those the mailbox does not hold yet are
    /// added, with their text censored.
    /// </summary>
    public abstract class ReceiveMessagesCmd<TIn> : MessageCmd<TIn>
    {
        protected ReceiveMessagesCmd(string method, TIn data)
        {
            Init(method, data);
        }

        protected override void OnOk(UserEditContext user, List<Message> result)
        {
            if (result == null) return;

            var added = false;
            foreach (var message in result)
            {
                // A message whose header id is already stored is skipped, so a repeated reply
                // neither doubles it nor censors it twice.
                if (user.Messages.Repository.GetMessage(message.Header.Id) != null) continue;

                message.Body.Text = ProfanityManager.Censor(message.Body.Text);
                user.Messages.Repository.Add(message, true);
                added = true;
            }

            // An empty or all-duplicate reply raises no events.
            if (!added) return;
            user.Messages.OnMessagesAdded.Enqueue();
            user.Messages.OnMessagesChanged.Enqueue();
        }
    }
}
