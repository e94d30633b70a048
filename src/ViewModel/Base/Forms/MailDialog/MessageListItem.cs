/*
 * Turns one conversation message into bindable properties. Set derives the local time text, the
 * message text, the ownership, NPC and alliance flags and the alliance emblem from a Message, and
 * the other methods show or hide a copy indicator and copy the text to the clipboard.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Dependencies.Utility;

namespace Assets.ViewModel.Base.Forms.MailDialog
{
    public class MessageListItem : SimpleContext, ISettableContext<Message>
    {
        public readonly StringProperty MessageTime = new StringProperty();
        public readonly StringProperty MessageText = new StringProperty();
        public readonly BoolProperty MessageOwner = new BoolProperty();
        public readonly BoolProperty IsAllainceMessage = new BoolProperty();
        public readonly BoolProperty IsNpcMessage = new BoolProperty();
        public readonly BoolProperty IsShowCopyIndicator = new BoolProperty();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

        public MessageListItem() { }

        public virtual void Set(Message message)
        {
            var date = message.Body.Time;
            // Sender id 0 marks a system or NPC message rather than one from a player.
            IsNpcMessage.Set(message.Body.UserIdFrom == 0);
            MessageTime.Set(Localizer.GetLocalDateTimeString(date));
            MessageText.Set(MailHelper.GetMessageText(message));
            // True when the signed-in user wrote the message, which lets the view tell the two
            // sides of the conversation apart.
            MessageOwner.Set(message.Body.UserIdFrom == AppModel.UserId);

            if (message.Body.AllianceId.HasValue)
            {
                // The alliance is looked up by id in AllianceNotes, and the emblem takes its logo,
                // id and name.
                var alliance = AppModel.AllianceNotes[message.Body.AllianceId.Value];
                IsAllainceMessage.Set(true);
                AllianceEmblem.Set(alliance.Logo, alliance.Id, alliance.Name);
            }
            else
            {
                IsAllainceMessage.Set(false);
            }
        }

        public void OnClick()
        {
            IsShowCopyIndicator.Set(false);
        }

        public void CopyToClipboard()
        {
            IsShowCopyIndicator.Set(false);
            // Hides the indicator first, then copies the currently shown text with a localized
            // confirmation message.
            ClipboardManager.CopyToClipboard((string)MessageText, Localizer.Instance.Localize("common-copiedToClipboard"));
        }

        public void ShowCopyIndicator()
        {
            IsShowCopyIndicator.Set(true);
        }

        public void HideCopyIndicator()
        {
            IsShowCopyIndicator.Set(false);
        }
    }
}
