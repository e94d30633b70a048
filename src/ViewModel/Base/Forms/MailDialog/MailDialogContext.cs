/*
 * Drives a one-to-one mail conversation form. State holds the other party's user id. When the form
 * is enabled, it clears the draft, binds the target user and marks the conversation read, then
 * requests the conversation and marks the context dirty on success. Refresh rebuilds
 * DialogMessages from the local message repository, and Subscribe enables the messages-added
 * event. The public methods ask for confirmation before blacklisting or deleting the conversation
 * and then return to the previous form, or build and send a user message, with _messageSending
 * blocking overlapping sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Commands;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.MailDialog
{
    public class MailDialogContext : FormContext<MailDialogContext.State>
    {
        public readonly ContextList<MessageListItem> DialogMessages = new ContextList<MessageListItem>();
        public readonly UserNoteContext TargetUser = new UserNoteContext();
        public readonly StringProperty TextMessageToSend = new StringProperty();
        public readonly BoolProperty TargetUserIsLapidus = new BoolProperty();
        /// <summary>
        /// Set from the send command's start until its ok or error callback; while it is true
        /// SendMessegeToTargetUser returns early, so a repeated tap cannot queue a second copy of
        /// the same message.
        /// </summary>
        private bool _messageSending;

        public class State
        {
            /// <summary>
            /// Stays -1 until the opener assigns the conversation partner; SetDialogData treats id
            /// 0 as the Lapidus conversation.
            /// </summary>
            public long UserId = -1;
        }

        public MailDialogContext()
        {
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-MailClient-mailDialogTitle");
        }

        protected override void OnEnabled()
        {
            TextMessageToSend.Set(string.Empty);
            SetDialogData(CurrentState.UserId);

            // The reply only marks the context dirty; the messages shown are read from the local
            // repository in Refresh, not taken from this command.
            new GetConversationCmd(CurrentState.UserId)
                .IfOk(cmd => MarkAsDirty())
                .Execute();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesAdded);
        }

        protected override void Refresh(UserReadContext user)
        {
            LoadMessages(user);
        }

        protected void SetDialogData(long userId)
        {
            TargetUser.Set(userId);
            TextMessageToSend.Set(string.Empty);
            // Id 0 flags the Lapidus conversation, matching MessageListItem, which treats sender 0
            // as an NPC.
            TargetUserIsLapidus.Set(userId == 0);
            // The edit scope is disposed right after marking; GetMessages repeats the marking on
            // every refresh, so messages that arrive while the form is open are also marked read.
            using (var userEx = AppModel.EditUser())
                userEx.Messages.MarkDialogAsRead(CurrentState.UserId);
        }

        protected IEnumerable<Message> GetMessages(UserReadContext user)
        {
            var messageDialog = user.Messages.Repository.GetDialog(CurrentState.UserId);
            using (var userEx = AppModel.EditUser())
                userEx.Messages.MarkDialogAsRead(CurrentState.UserId);
            // A conversation missing from the repository yields an empty sequence, so the list is
            // emptied rather than given null.
            return messageDialog == null ? Enumerable.Empty<Message>() : messageDialog.Messages;
        }

        protected virtual void LoadMessages(UserReadContext user)
        {
            DialogMessages.Set(GetMessages(user));
        }

        public void AddTargetUserToBlackList()
        {
            if (TargetUser != null)
            {
                var userText = Localizer.Instance.Localize("forms-mailForm-puUserToBlackListPopupMessage",
                    TargetUser.SectorName.Value);

                // Only Ok sends the blacklist command; Cancel or closing leaves everything as is,
                // and the form closes only after the command reports success.
                AppViewModel.Dialogs.OpenMessageBox(userText, DialogResult.Ok | DialogResult.Cancel, true,
                    result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            new MessageBlackListAddCmd(TargetUser.UserId)
                                .IfOk(sender => AppViewModel.Forms.OpenPrevious())
                                .Execute();
                        }
                    },
                    null, null);
            }
        }

        public void DeleteDialogWithTargetUser()
        {
            if (TargetUser != null)
            {
                var dialogText = Localizer.Instance.Localize("forms-mailForm-deleteDialogPopupMessage",
                    TargetUser.SectorName.Value);

                AppViewModel.Dialogs.OpenMessageBox(dialogText, DialogResult.Ok | DialogResult.Cancel, true,
                    result =>
                    {
                        if (result != DialogResult.Ok) return;
                        // The conversation is removed through an edit scope on the local model
                        // before the form returns to the previous one.
                        using (var userEx = AppModel.EditUser())
                            userEx.Messages.RemoveDialog(TargetUser.UserId);
                        AppViewModel.Forms.OpenPrevious();
                    },
                    null, null);
            }
        }

        public void SendMessegeToTargetUser()
        {
            // The cast reads the current draft; an empty draft, a missing target or a send already
            // in flight ends the call without sending.
            if (TextMessageToSend == null || string.IsNullOrEmpty((string)TextMessageToSend) ||
                TargetUser == null || _messageSending) return;

            // The trimmed text is written back, so a draft of only spaces becomes empty here,
            // fails the next check and is never sent.
            TextMessageToSend.Set(TextMessageToSend.Value.Trim());

            if (string.IsNullOrEmpty(TextMessageToSend.Value))
                return;

            var message = new Message();
            using (var user = AppModel.ReadUser())
            {
                // Header and body are built inside one ReadUser scope, so the sender id and
                // revision come from the same read of the user.
                message.Header = new MessageHeader
                {
                    Id = user.Id,
                    IsRead = false,
                    RefUserId = null,
                    Revision = user.Revision
                };

                message.Body = new MessageBody
                {
                    TypeId = MessageTypeId.UserMessage,
                    AllianceId = null,
                    DrawingPart = null,
                    TechnologyId = null,
                    TechnologyLevel = null,
                    Text = TextMessageToSend.Value,
                    Time = AppModel.ServerTime.UtcNow,
                    UserIdFrom = user.Id,
                    UserIdTo = TargetUser.UserId
                };
            }

            // On success the draft is cleared, but on error it is kept so the text can be sent
            // again; both paths release the sending flag.
            new MessageSendCmd(message)
                .IfStarting(cmd => _messageSending = true)
                .IfOk(m => { _messageSending = false; TextMessageToSend.Set(string.Empty); })
                .IfError(cmd => _messageSending = false)
                .Execute();
        }
    }
}
