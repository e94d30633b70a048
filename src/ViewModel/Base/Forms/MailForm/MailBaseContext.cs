using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Messages;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.MailForm
{
    /// <summary>
    /// Mail form with a dialogs tab and three report tabs, built by the Get*Tab methods so a
    /// derived form can swap in its own tab contexts. Opened with a State, it shows that tab;
    /// otherwise the first tab with unread mail.
    /// </summary>
    public class MailBaseContext : FormContext<MailBaseContext.State>
    {
        public readonly TabsContext Tabs;
        public readonly BoolProperty HasReports = new BoolProperty();
        public readonly IntProperty UnreadDialogsCount = new IntProperty();
        public readonly IntProperty UnreadMilitaryReportsCount = new IntProperty();
        public readonly IntProperty UnreadSocialReportsCount = new IntProperty();
        public readonly IntProperty UnreadScientificReportsCount = new IntProperty();

        public MailBaseContext()
        {
            // Tabs are listed in Tab order, so a tab's index equals (int)Tab.
            Tabs = new TabsContext(GetMailTab(), GetMilitaryReportsTab(), GetSocialReportsTab(), GetScientificReportsTab());
            Tabs.OnTabIndexChange += () => HasReports.Set(Tabs.Index != (int)Tab.Mail);
        }

        /// <summary>
        /// Shared by all mail tabs; reset to off on every initialize.
        /// </summary>
        public static bool MessagesEditModeEnabled { get; private set; }

        protected virtual TabItem GetMailTab()
        {
            return new TabItem(new DialogsMailContext());
        }

        protected virtual TabItem GetMilitaryReportsTab()
        {
            return new TabItem(new MilitaryMailContext());
        }

        protected virtual TabItem GetSocialReportsTab()
        {
            return new TabItem(new SocialMailContext());
        }

        protected virtual TabItem GetScientificReportsTab()
        {
            return new TabItem(new ScientificMailContext());
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            MessagesEditModeEnabled = false;
            TitleText.SetLocalizedValue("forms-MailClient-mailDefaultTitle");
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            var repository = user.Messages.Repository;
            UnreadDialogsCount.Set(repository.GetUnreadDialogsCount());
            UnreadMilitaryReportsCount.Set(repository.GetUnreadReportsCount(AdviserTypeId.Military));
            UnreadSocialReportsCount.Set(repository.GetUnreadReportsCount(AdviserTypeId.Diplomatic, AdviserTypeId.Trade));
            UnreadScientificReportsCount.Set(repository.GetUnreadReportsCount(AdviserTypeId.Scientific));

            // A requested tab is shown once; later refreshes keep the tab the user chose.
            if (CurrentState.TabToOpen != null)
            {
                Tabs.Index = (int)CurrentState.TabToOpen.Value;
                CurrentState.TabToOpen = null;
            }
            else if (Tabs.Index < 0)
            {
                Tabs.Index = UnreadDialogsCount.Value > 0 ? (int)Tab.Mail
                    : UnreadMilitaryReportsCount.Value > 0 ? (int)Tab.MilitaryReports
                    : UnreadSocialReportsCount.Value > 0 ? (int)Tab.SocialReports
                    : UnreadScientificReportsCount.Value > 0 ? (int)Tab.ScientificReports
                    : (int)Tab.Mail;
            }
        }

        protected override void OnDisabled()
        {
            if (Tabs.Index >= 0)
                CurrentState.TabToOpen = (Tab)Tabs.Index;
        }

        /// <summary>
        /// Toggles the shared edit mode of the report tabs.
        /// </summary>
        public void SetInEditState()
        {
            MessagesEditModeEnabled = !MessagesEditModeEnabled;
            foreach (var tab in Tabs.OfType<IMailTabItem>())
                tab.UpdateEditMode();
        }

        /// <summary>
        /// Marks every report of the open tab as read.
        /// </summary>
        public void ReadAllState()
        {
            var tab = Tabs[Tabs.Index] as IMailTabItem;
            if (tab != null)
                tab.ReadAll();
        }

        public enum Tab
        {
            Mail,
            MilitaryReports,
            SocialReports,
            ScientificReports
        }

        public class State
        {
            public Tab? TabToOpen;

            public State()
            {
            }

            public State(Tab tab)
            {
                TabToOpen = tab;
            }
        }
    }
}
