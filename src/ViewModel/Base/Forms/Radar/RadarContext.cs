/*
 * Drives the radar building form with four tabs. Initialize finds the industrial radar building on
 * the sector, throws when it is missing, titles the form with its type name and binds the
 * building-info, raid-location and locations tabs to a reference to it. Refresh picks the tab:
 * building info when QuestsUtils reports the radar as a target building, otherwise the persisted
 * TabToOpen; OnDisabled writes the current tab back so the form reopens there.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;

namespace Assets.ViewModel.Base.Forms.Radar
{
    using BuildingInfo;
    using Model.Base;
    using Model.Base.Gameplay;
    using Model.Base.Gameplay.Common.SceneObjects;
    using Model.Base.Gameplay.Static;
    using Model.Base.Gameplay.Static.Data;
    using ViewModel.Base.Common.Misc;
    using System;
    using Questinfo;

    public class RadarContext : FormContext<RadarContext.State>
    {
        /// <summary>
        /// Values are used as indexes into Tabs, so their order must match the contexts passed to
        /// TabsContext in the constructor, with SideMissions at the Story position.
        /// </summary>
        public enum Tab 
        {
            BuildingInfo = 0,
            RaidLocations,
            SideMissions,
            Locations,
        }

        public readonly TabsContext Tabs;
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly RadarRaidLocationsContext RaidLocations = new RadarRaidLocationsContext();
        public readonly RadarLocationsContext Locations = new RadarLocationsContext();
        public readonly StoryMapInfoContext Story = new StoryMapInfoContext();
        public readonly BoolProperty SideMissionTabShow = new BoolProperty();
        public readonly BoolProperty ShowBackground = new BoolProperty();

        public class State
        {
            public Tab TabToOpen;
            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }
            public State()
            {
                TabToOpen = Tab.BuildingInfo;
            }
        }

        public RadarContext()
        {
            Tabs = new TabsContext(BuildingInfo, 
                                   RaidLocations,
                                   Story,
                                   Locations);
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();
            var building = user.Sector.GetBuildingByType(Assets.Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdIndustrialRadar, 0);
            if (building == null)
            {
                throw new NullReferenceException("Radar building os not present on the sector. Cannot open radar form.");
            }
            TitleText.Set(building.Type.Name);
            
            var buildingRef = new UserRef<SceneObject>(user, building);
            CheckEmptyState();
            BuildingInfo.Set(buildingRef);
            RaidLocations.Set(buildingRef);
            Locations.Set(buildingRef);
            BuildingInfo.Set(buildingRef);

            // The side-mission tab is shown only when story raids are enabled.
            SideMissionTabShow.Set(AppModel.Settings.Features.StoryRaidsEnabled);
        }

        protected override void Refresh(UserReadContext user)
        {
            // Throws only when the app model is active and no static data is loaded.
            if(AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init Radar without StaticData");
            Tabs.Index = GetCurrentTab(user);
            Locations.FoundCount.Set(LocationsHelper.GetMineCount(user));
        }

        protected virtual int GetCurrentTab(UserReadContext user)
        {
            // Returns 0, the BuildingInfo tab, when the radar is a target building.
            return QuestsUtils.CheckTargetBuilding(user, Assets.Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdIndustrialRadar) ? 0 : (int)CurrentState.TabToOpen;
        }

        protected override void OnDisabled()
        {
            CurrentState.TabToOpen = (Tab)Tabs.Index; 
        }
    }
}
