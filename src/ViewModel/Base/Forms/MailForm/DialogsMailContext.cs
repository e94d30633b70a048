/*
 * Rebuilds the rows on every message change and sets IsEmpty from the resulting count.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Dialogs tab of the mail form: one row per conversation, the latest first.
    /// </summary>
    public class DialogsMailContext : RefreshableContext
    {
        public readonly ContextList<DialogItemContext> Dialogs = new ContextList<DialogItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Dialogs with no last message are left out, since both the sort and each row read
            // that message's time.
            Dialogs.Set(user.Messages.Repository.Dialogs
                .Where(d => d.LastMessage != null)
                .OrderByDescending(d => d.LastMessage.Body.Time));
            IsEmpty.Set(Dialogs.Count == 0);
        }
    }
}
