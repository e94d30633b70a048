/*
 * Hosts the VIP status form, which has a VIP tab and a daily loyalty tab. CurrentState.TabToOpen
 * records the requested tab. Refresh copies it into TabIndex and falls back to the VIP tab when
 * the loyalty program is off. While the form is enabled, a change to TabIndex disables the old tab
 * and sets the help and title texts. It then enables the new child context and writes the choice
 * back into the state. Only the selected child is enabled or disabled along with the form.
 */
namespace Assets.ViewModel.Base.Forms.VipStatus
{
    using System;

    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Forms.DailyLoyalty;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    

    public class VipStatusContext : FormContext<VipStatusContext.State>
    {
        public enum Tab
        {
            Vip = 0,
            DailyLoyalty = 1,
        }

        public class State
        {
            public Tab TabToOpen;
        }

        /// <summary>
        /// Starts at -1, which matches no Tab value, so the first Refresh always writes a real
        /// index.
        /// </summary>
        public readonly IntProperty TabIndex = new IntProperty(-1);
        public readonly VipInfoControlContext VipInfoControl = new VipInfoControlContext();
        public readonly DailyLoyaltyControlContext DailyLoyaltyInfoControl = new DailyLoyaltyControlContext();

        /// <summary>
        /// Only this child is switched on and off with the form. The other tab context stays
        /// disabled.
        /// </summary>
        private IContext _currentTab;

        public readonly BoolProperty DailyLoyaltyEnabled = new BoolProperty();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-vipStatus-headerTitle");
            
            DailyLoyaltyEnabled.Set(user.LoyalityProgram.Enabled);
        }

        protected override void Refresh(UserReadContext user)
        {
            // The check only applies while the app is active. Without static data, the VIP tab has
            // no level table to read.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init VipStatus without StaticData");
            }
            this.CheckEmptyState();

            // A loyalty tab requested while the program is disabled is redirected to the VIP tab
            // before it is applied.
            if (!DailyLoyaltyEnabled.Value && CurrentState.TabToOpen == Tab.DailyLoyalty)
            {
                CurrentState.TabToOpen = Tab.Vip;
            }

            int tabIntIndex = (int)this.CurrentState.TabToOpen;

            // Writes only when the index actually differs, so a refresh on the same tab does not
            // rebuild it.
            if (tabIntIndex != this.TabIndex)
            {
                this.TabIndex.Set(tabIntIndex);
            }
        }


        protected override void OnEnabled()
        {
            // Paired with the removal in OnDisabled, so a disabled form does not react to tab
            // changes.
            this.TabIndex.OnChange += this.TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            this.TabIndex.OnChange -= this.TabIndexOnChange;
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

        private void TabIndexOnChange()
        {
            if (_currentTab != null)
                _currentTab.Disable();

            // TabIndex holds the int form of Tab, where 0 is Vip and 1 is DailyLoyalty.
            var index = (Tab)(TabIndex.Value);

            if (index == Tab.DailyLoyalty)
            {
                AppViewModel.MainScene.Context.LoyaltyTabOpened.Set(true);
            }

            // Writes the shown tab back to the state, so later refreshes compare against it.
            CurrentState.TabToOpen = index;

            switch (index)
            {
                case Tab.Vip:
                    this.HelpText.Set("controls-wizardPopup-vipIntro");
                    TitleText.SetLocalizedValue("forms-vipStatus-headerTitle");
                    this._currentTab = this.VipInfoControl;
                    break;

                case Tab.DailyLoyalty:
                    this.HelpText.Set("controls-wizardPopup-loyaltyIntro");
                    TitleText.SetLocalizedValue("forms-dailyLoyalty-headerTitle");
                    this._currentTab = this.DailyLoyaltyInfoControl;
                    break;

                default:
                    // Any other index throws after the previous tab has already been disabled.
                    throw new InvalidOperationException("Tab " + index + " is not exists");
            }

            if (_currentTab != null)
                _currentTab.Enable();
        }


    }
}
