/*
 * Backs the form where an alliance member sends a broadcast message to chosen ranks. Refresh fills
 * the alliance note and lists the user's own past broadcast messages. It also computes how many
 * sends remain today from the static daily limits for leaders and deputies. OnSend works against a
 * separate counter, taken from the form state when the form is enabled, and decrements it only
 * after the send command succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.AllianceBroadcastMessage
{
    public class AllianceBroadcastMessageContext : FormContext<AllianceBroadcastMessageContext.State>
    {
        public readonly ContextList<MessageListItem> Messages = new ContextList<MessageListItem>();
        public readonly StringProperty TextMessageToSend = new StringProperty();
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly IntProperty AvailableMessageCount = new IntProperty();
        /// <summary>
        /// Send counter seeded from State.MessagesAmount in OnEnabled. It is kept apart from
        /// AvailableMessageCount, which Refresh derives from the alliance message info.
        /// </summary>
        private int _messagesAmount;

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-allianceBroadcastMessage-formTitle"));
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void OnEnabled()
        {
            _messagesAmount = CurrentState.MessagesAmount;
        }

        protected override void Refresh(UserReadContext user)
        {
            AllianceNote.Set(user, user.Alliance.Id, false);
            LoadMessages(user);

            var messageCount = 0;
            var messageInfo = user.Alliance.Message;
            // Only leaders and deputies get a nonzero count; any other rank shows 0. With no
            // message info, or when the last send fell on a different date than the normalized
            // current time, the full daily limit applies. Otherwise the count already sent by that
            // rank group is subtracted: a limit of 5 with 2 sent today gives 3.
            switch (user.Alliance.CurrentMember.RankId)
            {
                case AllianceMemberRankId.Leader:
                    messageCount = messageInfo == null || messageInfo.MessageSentDate.Date != user.Normalization.Time.Date
                                       ? StaticData.Current.AllianceData.LeaderMessagesDailyLimit
                                       : StaticData.Current.AllianceData.LeaderMessagesDailyLimit - messageInfo.LeaderDailyMessagesSent;
                    break;
                case AllianceMemberRankId.Deputy:
                    messageCount = messageInfo == null || messageInfo.MessageSentDate.Date != user.Normalization.Time.Date
                                       ? StaticData.Current.AllianceData.DeputyMessagesDailyLimit
                                       : StaticData.Current.AllianceData.DeputyMessagesDailyLimit - messageInfo.DeputiesDailyMessagesSent;
                    break;
            }

            AvailableMessageCount.Set(messageCount);
        }

        /// <summary>
        /// Only messages of the alliance global type that this user sent are listed.
        /// </summary>
        protected IEnumerable<Message> GetMessages(UserReadContext user)
        {
            return user.Messages.Repository.Messages
                .Where(m => m.Body.TypeId == MessageTypeId.AllianceGlobalMessage && m.Body.UserIdFrom == user.Id);
        }

        /// <summary>
        /// Virtual so a subclass can change how the list is loaded.
        /// </summary>
        protected virtual void LoadMessages(UserReadContext user)
        {
            Messages.Set(GetMessages(user));
        }

        public void OnSend()
        {
            if (string.IsNullOrEmpty(TextMessageToSend))
                return;

            // With no sends left, a message box appears and the draft is cleared instead of
            // sending.
            if (_messagesAmount == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceMembersForm-globalMessagesAmountInsufficient"));
                TextMessageToSend.Set(string.Empty);
                return;
            }

            // The text is trimmed before sending, and the target ranks come directly from the form
            // state.
            var cmd = new SendAllianceMessageCmd(TextMessageToSend.Value.Trim(), CurrentState.RankIds);

            // The counter drops and the input clears only on success; on failure the typed text
            // stays in place.
            cmd.IfOk(c =>
                {
                    _messagesAmount--;
                    TextMessageToSend.Set(string.Empty);
                })
               .Execute();
        }

        public class State
        {
            public int MessagesAmount;
            public List<int> RankIds;
        }
    }
}
