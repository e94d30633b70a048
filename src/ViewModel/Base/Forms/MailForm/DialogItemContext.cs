/*
 * Fills one dialog row from a MessageDialog and keeps its user id, so Open can ask for the mail
 * dialog form of that user. Set reads the last message's text through MailHelper and shows its
 * time as a local date string.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.MailDialog;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// One conversation in the dialogs tab: the other user, the last message and the unread count;
    /// Open shows the whole conversation.
    /// </summary>
    public class DialogItemContext : SimpleContext, ISettableContext<MessageDialog>
    {
        public readonly UserNoteContext User = new UserNoteContext();
        public readonly StringProperty LastMessage = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly IntProperty UnreadCount = new IntProperty();

        /// <summary>
        /// Kept apart from the note so Open needs only the id.
        /// </summary>
        private long _userId;

        public void Set(MessageDialog dialog)
        {
            _userId = dialog.UserId;
            User.Set(dialog.UserId);
            LastMessage.Set(MailHelper.GetMessageText(dialog.LastMessage));
            // Reads LastMessage without a null check. The dialogs tab passes only dialogs that
            // have one.
            Time.Set(Localizer.GetLocalDateTimeString(dialog.LastMessage.Body.Time));
            UnreadCount.Set(dialog.UnreadCount);
        }

        public void Open()
        {
            AppViewModel.Forms.Open(FormType.MailDialogForm, new MailDialogContext.State { UserId = _userId });
        }
    }
}
