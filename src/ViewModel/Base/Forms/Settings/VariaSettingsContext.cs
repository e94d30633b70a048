/*
 * Runs the settings form's two tabs and switches between them. The stored State picks which tab
 * opens, and TabIndex carries that choice to the view. Each change of TabIndex disables the
 * previous tab context and enables the chosen one. Set must run before the form is enabled,
 * because OnEnabled reads _currentState.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;


namespace Assets.ViewModel.Base.Forms.Settings
{
    public class VariaSettingsContext : SimpleContext
    {
        /// <summary>
        /// Members map to TabIndex values by position: Options is 0 and ServerSettings is 1.
        /// </summary>
        public enum Tab
        {
            Options,
            ServerSettings,
        }

        public class State
        {
            public Tab TabToOpen;
        }

        /// <summary>
        /// Keeps the open tab across disable and enable; ChangeTabIndex writes each chosen tab back
        /// into it.
        /// </summary>
        private State _currentState;
        /// <summary>
        /// The tab context that is currently enabled; it stays null until the first tab change.
        /// </summary>
        private IContext _currentTab;

        public readonly OptionsContext Options = new OptionsContext();
		public readonly ServerSelectionSettingsContext ServerSelectionSettings = new ServerSelectionSettingsContext();

        /// <summary>
        /// Starts at -1, which matches no tab, so the first Set in OnEnabled to 0 or 1 is a real
        /// change.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);
		public readonly BoolProperty ShowServerSelection = new BoolProperty();

        public VariaSettingsContext()
        {
        }

        public void Set(State state)
        {
			// A null state opens the Options tab.
			_currentState = state ?? new State
			{
				TabToOpen = Tab.Options,
			};
			var clusters = AppModel.Auth.GetClusters();
            // Server selection is shown only when more than one cluster exists; a null list hides
            // it.
            ShowServerSelection.Set(clusters != null &&  clusters.Count > 1);
        }

        public void Set()
        {
            // A fresh State opens Options, because it is the enum's default value.
            _currentState = new State();
        }

        protected override void OnEnabled()
        {
            // The handler is attached before the Set, so setting the stored tab can switch to that
            // tab.
            TabIndex.OnChange += OnTabIndexChange;
            TabIndex.Set((int)_currentState.TabToOpen);
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= OnTabIndexChange;
        }

        protected override void DisableChildren()
        {
            var tab = (int)_currentState.TabToOpen;
            // If TabIndex differs from the stored tab, it is set back so the view and the state
            // agree.
            if (tab != TabIndex)
            {
                TabIndex.Set(tab);
            }
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
        }

        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        private void OnTabIndexChange()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                ChangeTabIndex(user);
            }
        }

        private void ChangeTabIndex(UserReadContext user)
		{
			// Any value other than 0 or 1 reaches the default branch and throws.
			var tab = (Tab)TabIndex.Value;
			_currentState.TabToOpen = tab;
			if (_currentTab != null)
			{
				// The old tab is disabled before the new one is chosen, so at most one tab stays
				// enabled.
				_currentTab.Disable();
			}
			switch (tab)
			{
				case Tab.Options:
					// Only the Options tab is given user data before it is enabled.
					Options.Set(user);
					_currentTab = Options;
					break;
				case Tab.ServerSettings:
					_currentTab = ServerSelectionSettings;
					break;
				default:
					throw new ArgumentOutOfRangeException(tab.ToString());
			}
			if (_currentTab != null)
			{
				_currentTab.Enable();
			}
		}
    }
}
