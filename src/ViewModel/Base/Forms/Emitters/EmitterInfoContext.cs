/*
 * Form for an emitter tower with four tabs. The constructors build the tab contexts, pick the
 * garrison tab by a feature flag and register the tabs with TabsContext in the order of the Tab
 * enum. Initialize hands the location reference to every tab. Refresh opens the tab stored in
 * State and builds the title from the tower's name and level. When the tab index changes,
 * SaveCurrentTabIndex stores the new tab in State and hands the location to it again.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Emitters.EmitterConversion;
using Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits;
using System;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class EmitterInfoContext : FormContext<EmitterInfoContext.State>
    {
        /// <summary>
        /// The order must match the order of the contexts passed to TabsContext, because indices
        /// and Tab values are cast into each other.
        /// </summary>
        public enum Tab
        {
            Info,
            Units,
            Conversion,
            History
        }

        public class State
        {
            /// <summary>
            /// Updated on every tab switch, so the next Refresh opens the tab the user last chose.
            /// </summary>
            public Tab TabToOpen;
            public UserRef<Location> LocationRef;
        }

        public readonly BoolProperty DefenderLimitEnabled = new BoolProperty();

        public readonly TabsContext Tabs;
        public readonly EmitterInfoTabContext EmitterInfo = new EmitterInfoTabContext();
        /// <summary>
        /// Both constructors replace this initializer's value, either with GetUnitsTab's choice or
        /// with the tab that is passed in.
        /// </summary>
        public readonly EmitterUnitsTabContext EmitterGarrison = new EmitterUnitsTabContext();
        public readonly EmitterConversionTabContext EmitterConversion = new EmitterConversionTabContext();
        public readonly EmitterHistoryTabContext EmitterHistory = new EmitterHistoryTabContext();

        public EmitterInfoContext()
        {
            EmitterGarrison = GetUnitsTab();
            Tabs = new TabsContext(EmitterInfo,
                                   EmitterGarrison,
                                   EmitterConversion,
                                   EmitterHistory);
            // Subscribed only after Tabs is assigned; SaveCurrentTabIndex still checks Tabs for
            // null.
            Tabs.OnTabIndexChange += SaveCurrentTabIndex;
        }

        /// <summary>
        /// A null tab keeps the one made above; without a units tab the garrison tab is chosen as
        /// the constructor above chooses it.
        /// </summary>
        public EmitterInfoContext(EmitterInfoTabContext info, EmitterUnitsTabContext units, EmitterConversionTabContext conversion, EmitterHistoryTabContext history)
        {
            EmitterInfo = info ?? EmitterInfo;
            EmitterGarrison = units ?? GetUnitsTab();
            EmitterConversion = conversion ?? EmitterConversion;
            EmitterHistory = history ?? EmitterHistory;
            Tabs = new TabsContext(EmitterInfo, EmitterGarrison, EmitterConversion, EmitterHistory);
            Tabs.OnTabIndexChange += SaveCurrentTabIndex;
        }

        #region Context

        protected override void Initialize(UserReadContext user)
        {
            // Every tab receives the location up front, and the history tab starts on resource
            // transfers.
            EmitterInfo.Set(CurrentState.LocationRef);
            EmitterGarrison.Set(CurrentState.LocationRef);
            EmitterConversion.Set(CurrentState.LocationRef);
            EmitterHistory.Set(CurrentState.LocationRef, EmitterHistoryTabContext.Tab.ResourcesTransfering);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Refuses to refresh while the app is active but no static data is loaded.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init UntiShop without StaticData");

            if (CurrentState.LocationRef.IsNull)
                return;
            CheckEmptyState();

            // Restores the tab saved in State; SetTab then hands the location to that tab again.
            Tabs.Index = (int)CurrentState.TabToOpen;
            SetTab((Tab)Tabs.Index);

            LocationGameData data = CurrentState.LocationRef.Get(user).GameData;

            // The title is the tower name, a space and the localized level text; for a tower named
            // "North" at level 3, the level string is formatted with 3.
            TitleText.Set(string.Format("{0} {1}", data.Name, Localizer.Instance.Localize("forms-emitterInfo-header-level", data.TowerData.Level)));

            // This flag is read on every refresh, whereas the garrison tab's type is fixed when
            // the form is constructed.
            DefenderLimitEnabled.Set(AppModel.Settings.Features.DefenderLimitEnabled);
        }

        #endregion

        /// <summary>
        /// The feature flag at construction time decides which garrison context class is used for
        /// the lifetime of the form.
        /// </summary>
        private static EmitterUnitsTabContext GetUnitsTab()
        {
            if (AppModel.Settings.Features.DefenderLimitEnabled)
                return new EmitterGarrisonWithLimitsContext();
            else
                return new EmitterGarrisonNoLimitsContext();
        }

        private void SetTab(Tab tab)
        {
            switch (tab)
            {
                case Tab.Info:
                    EmitterInfo.Set(CurrentState.LocationRef);
                    break;

                case Tab.Units:
                    EmitterGarrison.Set(CurrentState.LocationRef);
                    break;

                case Tab.Conversion:
                    EmitterConversion.Set(CurrentState.LocationRef);
                    break;

                case Tab.History:
                    // Each time History is chosen, its sub-tab request is reset to resource
                    // transfers; the history context copies that request into TabIndex when it is
                    // enabled.
                    EmitterHistory.Set(CurrentState.LocationRef, EmitterHistoryTabContext.Tab.ResourcesTransfering);
                    break;

                default:
                    // An unknown tab is only logged, whereas the history tab throws for an unknown
                    // value.
                    Debug.Log("EmitterInfo: Tab doesn't exist");
                    break;
            }
        }

        private void SaveCurrentTabIndex()
        {
            // Guards any call that arrives before Tabs is assigned.
            if (Tabs == null)
                return;

            // Stored so that Refresh reopens this tab instead of the one the form was opened with.
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            SetTab(CurrentState.TabToOpen);
        }
    }
}
