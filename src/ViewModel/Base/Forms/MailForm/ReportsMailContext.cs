/*
 * Keeps one report tab in step with the mailbox and its filter. Initialize fills the drop-down
 * with the subclass's filter keys and selects entry 0. The tab subscribes to changes in the user's
 * messages, and while enabled a drop-down selection marks it dirty. Refresh copies the selected
 * index, has the subclass fill Reports, then sets IsEmpty. ReadAll marks the shown unread reports
 * as read through an edit of the user, then marks the tab dirty so it is rebuilt.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Forms.MailForm.AdvisersReportsItems;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// A report tab of the mail form: the reports of one adviser, filtered by the drop-down, and
    /// refreshed whenever the mailbox changes.
    /// </summary>
    public abstract class ReportsMailContext<TItem> : RefreshableContext, IMailTabItem
        where TItem : BaseReportContext
    {
        public readonly ContextList<TItem> Reports = new ContextList<TItem>();
        public readonly DropDownContext DropDown = new DropDownContext();
        public readonly IntProperty DropDownIndex = new IntProperty();
        public readonly BoolProperty IsEmpty = new BoolProperty();

        /// <summary>
        /// Localization keys of the drop-down entries.
        /// </summary>
        protected abstract string[] Filters { get; }

        protected abstract void SetReports(UserReadContext user);

        protected override void Initialize(UserReadContext user)
        {
            DropDown.Set(Filters, 0, true);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void OnEnabled()
        {
            // The handler is attached only while the tab is enabled and removed again in
            // OnDisabled, so a disabled tab ignores selections.
            DropDown.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            DropDown.OnItemSelected -= MarkAsDirty;
        }

        protected override void Refresh(UserReadContext user)
        {
            DropDownIndex.Set(DropDown.Index);
            SetReports(user);
            // This runs after SetReports, so it reflects the list just built rather than the
            // previous one.
            IsEmpty.Set(Reports.Count == 0);
        }

        public void ReadAll()
        {
            // Only unread reports are collected; when there are none, no edit of the user is
            // opened and the tab is not marked dirty.
            var ids = Reports.List.Where(r => !r.IsRead).Select(r => r.MessageId.Value).ToList();
            if (ids.Count == 0) return;

            using (var user = AppModel.EditUser())
                user.Messages.MarkMessagesAsRead(ids);
            MarkAsDirty();
        }

        public void UpdateEditMode()
        {
            foreach (var report in Reports.List)
                report.UpdateEditMode();
        }
    }
}
