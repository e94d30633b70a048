/*
 * Loads the alliance broadcast messages returned by the base GetMessages into the Messages list.
 * Each list item is built as a NordsMessageListItemContext rather than the base item type.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.ViewModel.Base.Forms.MailDialog;
using Assets.ViewModel.Nords.Forms.MailDialog;

namespace Assets.ViewModel.Nords.Forms.AllianceBroadcastMessage
{
    class NordsAllianceBroadcastMessageContext : AllianceBroadcastMessageContext
    {
        protected override void LoadMessages(UserReadContext user)
        {
            IEnumerable<Message> messages = GetMessages(user);
            Messages.GetSetter<MessageListItem, Message>(messages).Set<NordsMessageListItemContext>();
        }
    }
}
