/*
 * Fills one mail dialog row from a Message: its time text, its body text, whether it came from an
 * NPC or from the current user, and an alliance emblem when an alliance note is found. All results
 * go into the item's observable properties.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.MailDialog;

namespace Assets.ViewModel.Nords.Forms.MailDialog
{
    /// <summary>
    /// Контекст элемента виджета, предназначеный для отображения и управления конкретным сообщением.
    /// </summary>
    /// <seealso cref="Assets.ViewModel.Base.Forms.MailDialog.MessageListItem" />
    public class NordsMessageListItemContext : MessageListItem
    {
        public override void Set(Message message)
        {
            var timeStamp = message.Body.Time;

            // A sender id of exactly 0 marks an NPC message: null gives false, 0 gives true, 42
            // gives false.
            IsNpcMessage.Set(
                0 == (message.Body.UserIdFrom ?? 0)
                && null != message.Body.UserIdFrom);
            
            string behindText  = Localizer.Instance.Localize("controls-textColorCode-mainWhiteColor");
            string colorCode = Localizer.Instance.Localize("controls-textColorCode-timeColor");

            // The localized date, with its parts colored by the timeColor code, is inserted into
            // the mainWhiteColor format string.
            MessageTime.Set(string.Format(
                behindText,
                Localizer.GetLocalDateTimeString(
                    timeStamp,
                    true,
                    " ",
                    null,
                    colorCode)));

            MessageText.Set(MailHelper.GetMessageText(message));

            // A null sender is never treated as the owner.
            MessageOwner.Set
                (message.Body.UserIdFrom
                 == AppModel.UserId
                 && null != message.Body.UserIdFrom);

            if (null == message.Body.AllianceId)
            {
                IsAllainceMessage.Set(false);
            }
            else
            {
                // When no note comes back, the emblem is left untouched and the row is shown as a
                // non-alliance message.
                AllianceNote note = AppModel.AllianceNotes[(Int64)message.Body.AllianceId];
                if(note != null)
                {
                    AllianceEmblem.Set(note.Logo, note.Id, note.Name);
                    IsAllainceMessage.Set(true);
                }
                else
                {
                    IsAllainceMessage.Set(false);
                }
                
            }
        }
        
    }
}
