using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.ViewModel.Base.Forms.Bunker
{
    /// <summary>
    /// Bunker form with the building info tab and the tab of the troops in the sector and in the
    /// bunker.
    /// </summary>
    public class BunkerContext : FormContext<BunkerContext.State>
    {
        /// <summary>
        /// The values are the tab indexes, in the order of the contexts given to Tabs.
        /// </summary>
        public enum Tab
        {
            BuildingInfo = 0,
            TroopsInfo = 1,
            Info = BuildingInfo
        }

        public class State
        {
            public Tab TabToOpen = Tab.BuildingInfo;
        }

        public readonly TabsContext Tabs;
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly NordsTroopsInSectorContext TroopsInfo = new NordsTroopsInSectorContext();

        public BunkerContext()
        {
            Tabs = new TabsContext(BuildingInfo, TroopsInfo);
        }

        protected override void Initialize(UserReadContext user)
        {
            CheckEmptyState();

            var building = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdBunker);
            if (building == null)
                return;

            TitleText.Set(building.Type.Name);
            BuildingInfo.Set(new UserRef<SceneObject>(user, building));
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();
            Tabs.Index = (int) CurrentState.TabToOpen;
        }

        /// <summary>
        /// Keeps the open tab, so the next opening returns to it.
        /// </summary>
        protected override void OnDisabled()
        {
            if (CurrentState != null)
                CurrentState.TabToOpen = (Tab) Tabs.Index;
        }
    }
}
