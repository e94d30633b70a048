using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Controls.Wizard;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Mail form with a dialogs tab and three report tabs; only the selected tab context is kept
    /// enabled.
    /// </summary>
    public class MailContext : FormContext<MailContext.State>
    {
        public readonly BoolProperty HasReports = new BoolProperty();
        /// <summary>
        /// Starts at 1, which differs from the index chosen on the first refresh, so setting it
        /// there normally fires the change handler.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(1);
        public readonly IntProperty UnreadDialogsCount = new IntProperty();
        public readonly IntProperty UnreadMilitaryReportsCount = new IntProperty();
        public readonly IntProperty UnreadSocialReportsCount = new IntProperty();
        public readonly IntProperty UnreadScientificReportsCount = new IntProperty();

        public readonly DropDownContext DropDown = new DropDownContext();

        public readonly DialogsMailContext Dialogs;
        public readonly MilitaryMailContext MilitaryReports;
        public readonly SocialMailContext SocialReports;
        public readonly ScientificMailContext ScientificReports;
        private IContext _currentTab;

        /// <summary>
        /// Null arguments are replaced by default tab contexts.
        /// </summary>
        public MailContext()
            : this(null, null, null, null) { }

        public MailContext(DialogsMailContext dialogs, MilitaryMailContext militaryReports, SocialMailContext socialReports, ScientificMailContext scientificReports)
        {
            Dialogs = dialogs ?? new DialogsMailContext();
            MilitaryReports = militaryReports ?? new MilitaryMailContext();
            SocialReports = socialReports ?? new SocialMailContext();
            ScientificReports = scientificReports ?? new ScientificMailContext();
        }

        /// <summary>
        /// Static, so the edit mode is shared by all mail forms and report tabs; it is reset to off
        /// on every initialize.
        /// </summary>
        public static bool MessagesEditModeEnabled { get; private set; }

        protected override void Initialize(UserReadContext user)
        {
            TabIndex.OnChange += TabIndexOnChange;
            MessagesEditModeEnabled = false;
            TitleText.SetLocalizedValue("forms-MailClient-mailDefaultTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            UnreadDialogsCount.Set(user.Messages.Repository.GetUnreadDialogsCount());
            UnreadMilitaryReportsCount.Set(user.Messages.Repository.GetUnreadReportsCount(AdviserTypeId.Military));
            UnreadSocialReportsCount.Set(user.Messages.Repository.GetUnreadReportsCount(
                AdviserTypeId.Diplomatic, AdviserTypeId.Trade));
            UnreadScientificReportsCount.Set(user.Messages.Repository.GetUnreadReportsCount(AdviserTypeId.Scientific));
            // A saved state keeps its tab; otherwise the first tab with unread items is opened, in
            // the order dialogs, military, social, scientific, falling back to dialogs.
            var tabIndex = CurrentState != null
                               ? (int)CurrentState.Tab
                               : UnreadDialogsCount.Value > 0
                                     ? (int)Tabs.Mail
                                     : UnreadMilitaryReportsCount.Value > 0
                                           ? (int)Tabs.MilitaryReports
                                           : UnreadSocialReportsCount.Value > 0
                                                 ? (int)Tabs.SocialReports
                                                 : UnreadScientificReportsCount.Value > 0
                                                       ? (int)Tabs.ScientificReports
                                                       : (int)Tabs.Mail;

            CheckEmptyState();

            // If the index did not change, no change event fires, so the handler is called by hand
            // the first time to create and enable a tab.
            if (TabIndex.Set(tabIndex) == false && _currentTab == null)
            {
                TabIndexOnChange();
            }
            CheckQuestCompletions(user);
        }

        /// <summary>
        /// Runs on every tab index change and swaps which child tab context is enabled.
        /// </summary>
        private void TabIndexOnChange()
        {
            CurrentState.Tab = (Tabs)TabIndex.Value;
            WizardManager.CheckMailTab(CurrentState.Tab);

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                CheckQuestCompletions(user);
            }
            // Assigned again after the calls above, so the state matches the index even if those
            // calls changed it.
            CurrentState.Tab = (Tabs)TabIndex.Value;
            
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
            // An index outside the enum yields null, leaving no tab enabled.
            _currentTab = GetTabContext(CurrentState.Tab);
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }
        
        /// <summary>
        /// Only the dialogs tab counts for the open-mail quest completion; report tabs return
        /// early.
        /// </summary>
        protected virtual void CheckQuestCompletions(UserReadContext user)
        {
            var tabIndex = CurrentState.Tab;
            switch (tabIndex)
            {
                case Tabs.Mail:
                    break;
                default:
                    return;
            }
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenMail, 0);
        }

        private IContext GetTabContext(Tabs tab)
        {
            switch (tab)
            {
                case Tabs.Mail:
                    // HasReports is true for the three report tabs and false for dialogs.
                    HasReports.Set(false);
                    return Dialogs;
                case Tabs.MilitaryReports:
                    HasReports.Set(true);
                    return MilitaryReports;
                case Tabs.SocialReports:
                    HasReports.Set(true);
                    return SocialReports;
                case Tabs.ScientificReports:
                    HasReports.Set(true);
                    return ScientificReports;
            }

            return null;
        }

        /// <summary>
        /// Toggles the shared edit mode; the dialogs tab is not told about it.
        /// </summary>
        public void SetInEditState()
        {
            MessagesEditModeEnabled = !MessagesEditModeEnabled;
            MilitaryReports.UpdateEditMode();
            SocialReports.UpdateEditMode();
            ScientificReports.UpdateEditMode();
        }

        /// <summary>
        /// Has no effect on the dialogs tab.
        /// </summary>
        public void ReadAllState()
        {
            switch (CurrentState.Tab)
            {
                case Tabs.MilitaryReports:
                    MilitaryReports.ReadAll();
                    break;
                case Tabs.SocialReports:
                    SocialReports.ReadAll();
                    break;
                case Tabs.ScientificReports:
                    ScientificReports.ReadAll();
                    break;
            }
        }

        public enum Tabs
        {
            Mail,
            MilitaryReports,
            SocialReports,
            ScientificReports
        }
        public class State
        {
            public Tabs Tab;
        }
    }
}
