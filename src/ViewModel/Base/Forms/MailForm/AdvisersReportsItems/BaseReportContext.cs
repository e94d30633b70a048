/*
 * Holds the bindable state shared by every adviser report row in the mail form, along with the
 * actions each report kind inherits. Set fills the properties from a message's header and body.
 * MarkAsRead and Delete write to the user model inside an edit scope. ShowDetails by default only
 * marks the report read. Subclasses override Set and ShowDetails and call the base first, so the
 * shared fields are filled before their own type switch runs.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Forms.Embassy;
using Assets.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
    public class BaseReportContext : SimpleContext, ISettableContext<BaseReportContext.Parameters>
    {
        public readonly LongProperty MessageId = new LongProperty();
        public readonly BoolProperty IsRead = new BoolProperty();
        public readonly BoolProperty IsInEditMode = new BoolProperty();
        public readonly IntProperty ReportType = new IntProperty();
        public readonly StringProperty DateTime = new StringProperty();
        public readonly StringProperty Message = new StringProperty();

        public readonly BoolProperty ShowPointer = new BoolProperty();

        /// <summary>
        /// A null value leaves every property untouched. Otherwise the date is formatted with the
        /// parameter's DayFormat, and the id and read flag come from the header, so later
        /// MarkAsRead and Delete act on this message id.
        /// </summary>
        public virtual void Set(Parameters value)
        {
            if (value == null)
            {
                return;
            }

            // Edit mode is reread from the MailBaseContext static flag each time a row is filled,
            // so a reused row follows the current global mode.
            UpdateEditMode();

            DateTime.Set(Localizer.GetLocalDateTimeString(value.Message.Body.Time, false, " ",
                                                          dFormat: value.DayFormat));
            MessageId.Set(value.Message.Header.Id);
            IsRead.Set(value.Message.Header.IsRead);
            Message.Set(AdvisersReportHelper.GetReportText(value.Message));
        }

        public virtual void UpdateEditMode()
        {
            IsInEditMode.Set(MailBaseContext.MessagesEditModeEnabled);
        }

        /// <summary>
        /// The model is written only when the row is unread and the app is active. IsRead becomes
        /// true in every case, so the row shows as read even when no model write happened.
        /// </summary>
        public virtual void MarkAsRead()
        {
            if (!IsRead && AppModel.IsActive)
            {
                using (var user = AppModel.EditUser())
                {
                    user.Messages.MarkMessageAsRead(MessageId);
                }
            }
            IsRead.Set(true);
        }

        /// <summary>
        /// Removes the message by MessageId only and changes no property here. Subclasses may
        /// navigate after this call.
        /// </summary>
        public virtual void Delete()
        {
            using (var user = AppModel.EditUser())
            {
                user.Messages.RemoveMessage(MessageId);
            }
        }

        public virtual void SetPointerVisibility(bool active)
        {
            ShowPointer.Set(active);
        }

        public virtual void ShowDetails()
        {
            MarkAsRead();
        }

        /// <summary>
        /// Set reads Message.Header and Message.Body, so both must be present whenever a non-null
        /// Parameters is passed.
        /// </summary>
        public class Parameters
        {
            public int Index;
            public Message Message;
            public string DayFormat;
        }
    }
}
