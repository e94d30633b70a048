/*
 * Unit shop form with four unit-category tabs plus a production queue tab, of which only one is
 * enabled at a time. TabIndex is the selector. Initialize subscribes TabIndexOnChange to it, and
 * Refresh brings it in line with CurrentState.TabToOpen. TabIndexOnChange writes the choice back
 * into state, disables the previous tab, picks the new one, notifies the wizard and enables it.
 * EnableChildren and DisableChildren act only on that current tab.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using System;
using Assets.ViewModel.Base.Controls.Wizard;

namespace Assets.ViewModel.Base.Forms.UnitShop
{
    public class UnitShopContext : FormContext<UnitShopContext.State>
    {
        public readonly UnitShopTabContext Infantry;
        public readonly UnitShopTabContext Armoured;
        public readonly UnitShopTabContext Artillery;
        public readonly UnitShopTabContext Aerospace;
        public readonly UnitShopQueueTabContext Queue = new UnitShopQueueTabContext();
        public readonly IntProperty TabIndex = new IntProperty();

        private IContext _currentTab;

        /// <summary>
        /// Passes nulls so every category tab gets a default instance.
        /// </summary>
        public UnitShopContext()
            : this(null, null, null, null) { }

        /// <summary>
        /// Each null argument is replaced by a default tab for its category, so callers may
        /// override any subset.
        /// </summary>
        public UnitShopContext(UnitShopTabContext infantry, UnitShopTabContext armoured, UnitShopTabContext artillery, UnitShopTabContext aerospace)
        {
            Infantry = infantry ?? new UnitShopTabContext(UnitShopBaseContext.Tab.Infantry);
            Armoured = armoured ?? new UnitShopTabContext(UnitShopBaseContext.Tab.Armoured);
            Artillery = artillery ?? new UnitShopTabContext(UnitShopBaseContext.Tab.Artillery);
            Aerospace = aerospace ?? new UnitShopTabContext(UnitShopBaseContext.Tab.Aerospace);
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            
            // After this subscription, every TabIndex change switches the enabled tab.
            TabIndex.OnChange += TabIndexOnChange;
            TitleText.SetLocalizedValue("forms-unitShop-headerTitle");

            if (!AppModel.IsActive)
            {
                MarkAsDirty();
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            // Only enforced while the app model is active; otherwise refresh proceeds without
            // static data.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init UntiShop without StaticData");
            }

            CheckEmptyState();
            
            // Example: state asks for Queue (4) while TabIndex is 0, so Set(4) runs and the
            // OnChange handler does the switch.
            var tabIndex = (int)CurrentState.TabToOpen;
            if (tabIndex != TabIndex)
            {
                TabIndex.Set(tabIndex);
                return;
            }

            // When the index already matches, the handler is called directly so the current tab is
            // still disabled, re-enabled and reported to the wizard.
            TabIndexOnChange();
        }

        private void TabIndexOnChange()
        {
            // An integer outside 0 to 4 reaches the default branch and throws, after the old tab
            // has already been disabled.
            var tab = (Tab)TabIndex.Value;
            // Stored back so the next Refresh sees this tab as already selected.
            CurrentState.TabToOpen = tab;

            if (_currentTab != null)
            {
                _currentTab.Disable();
            }

            switch (tab)
            {
                case Tab.Infantry:
                    _currentTab = Infantry;
                    break;
                case Tab.Armoured:
                    _currentTab = Armoured;
                    break;
                case Tab.Artillery:
                    _currentTab = Artillery;
                    break;
                case Tab.Aerospace:
                    _currentTab = Aerospace;
                    break;
                case Tab.Queue:
                    _currentTab = Queue;
                    break;
                default:
                    throw new InvalidOperationException("Tab doesn't exists");
            }

            // The wizard is told about the tab before the tab is enabled.
            WizardManager.UnitShopCheckTab(tab);

            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        /// <summary>
        /// Only the selected tab is enabled; the other tabs stay disabled.
        /// </summary>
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

        /// <summary>
        /// Declaration order fixes the TabIndex values: Infantry 0, Armoured 1, Artillery 2,
        /// Aerospace 3, Queue 4.
        /// </summary>
        public enum Tab
        {
            Infantry,
            Armoured,
            Artillery,
            Aerospace,
            Queue,
        }

        /// <summary>
        /// Form state; this context reads and writes TabToOpen only.
        /// </summary>
        public class State
        {
            public Tab TabToOpen;
            public int? ScrollToSceneObjectTypeId;
        }
    }
}
