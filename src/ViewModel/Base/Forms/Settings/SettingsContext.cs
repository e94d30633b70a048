/*
 * The settings form, with five tabs. TabIndex decides which tab context is enabled, and only that
 * one is kept in _currentTab. The form's State carries the tab to open, so Refresh writes it into
 * TabIndex. The change handler then disables the old tab, sets the title and enables the new one,
 * and writes the choice back into State. Refresh also updates the unread counts for news and
 * support replies.
 */
using System;
using Assets.Dependencies.Kayako;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class SettingsContext : FormContext<SettingsContext.State>
    {
        public enum Tab
        {
            Help,
            VariaSettings,
            Profile,
            News,
            About
        }

        public readonly VariaSettingsContext VariaSettings = new VariaSettingsContext();
        public readonly HelpContext Help = new HelpContext();
        public readonly ProfileContext Profile = new ProfileContext();
        public readonly NewsTabContext News = new NewsTabContext();
        public readonly AboutContext About = new AboutContext();

        /// <summary>
        /// This starts at -1, which matches no tab, so the first Set with any tab value differs
        /// from it.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);
        public readonly IntProperty NewsCount = new IntProperty();
        public readonly IntProperty SupportRepliesCount = new IntProperty();

        /// <summary>
        /// This is the only tab that gets enabled and disabled along with the form.
        /// </summary>
        private IContext _currentTab;

        protected override void Initialize(UserReadContext user)
        {
            // The handler is attached once here, so every later change to TabIndex swaps the tab.
            TabIndex.OnChange += OnTabIndexChange;
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(AppViewModel.KayakoSupport.OnReplyCountChange);
            Subscriber.Enable(user.Messages.OnMessagesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            // When Set returns false, ChangeTabIndex is called directly here so that the tab is
            // still applied. Otherwise OnTabIndexChange handles it.
            if (!TabIndex.Set((int)CurrentState.TabToOpen))
                ChangeTabIndex(user);

            // Shows zero when the support manager cannot be used.
            SupportRepliesCount.Set(KayakoSupportManager.CanUse ? AppViewModel.KayakoSupport.UnreadCount : 0);
            NewsCount.Set(user.Messages.GetGlobalMessagesUnreadCount());
        }

        private void OnTabIndexChange()
        {
            // The change handler has no user context of its own, so it reads one here.
            using (var user = Model.Base.AppModel.ReadUserOrUseCurrent())
            {
                ChangeTabIndex(user);
            }
        }

        private void ChangeTabIndex(Model.Base.Gameplay.UserReadContext user)
        {
            // The int is cast straight to Tab. A value outside 0 to 4, such as the initial -1,
            // reaches the default case and throws.
            var tabIndex = (Tab)TabIndex.Value;
            CurrentState.TabToOpen = tabIndex;

            // The previous tab is always disabled first. Choosing the same tab again disables it
            // and then enables it again.
            if (_currentTab != null)
                _currentTab.Disable();

            switch (tabIndex)
            {
                case Tab.Help:
                    TitleText.SetLocalizedValue("forms-settings-helpTabName");
                    _currentTab = Help;
                    break;
                case Tab.VariaSettings:
                    TitleText.SetLocalizedValue("forms-settings-optionsTabName");
                    // Only this tab receives a sub-state, which selects its inner tab, for example
                    // ServerSettings from ServerInfoContext.OpenSettings.
                    VariaSettings.Set(CurrentState.VariaSettingsState);
                    _currentTab = VariaSettings;
                    break;

                case Tab.Profile:
                    TitleText.SetLocalizedValue("forms-settings-profileTabName");
                    _currentTab = Profile;
                    break;

                case Tab.News:
                    TitleText.SetLocalizedValue("forms-settings-newsTabName");
                    _currentTab = News;
                    break;

                case Tab.About:
                    TitleText.SetLocalizedValue("forms-settings-aboutTabName");
                    _currentTab = About;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(tabIndex.ToString());
            }

            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        /// <summary>
        /// Unless set, TabToOpen is Help, the first enum member, and the VariaSettings sub-tab is
        /// Options.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
            public VariaSettingsContext.State VariaSettingsState = new VariaSettingsContext.State { TabToOpen = VariaSettingsContext.Tab.Options };
        }
    }
}
