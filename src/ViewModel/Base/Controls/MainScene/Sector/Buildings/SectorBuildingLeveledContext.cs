/*
 * Adds a level label and an upgrade-available flag to the slot binding. It subscribes to worker,
 * purchase-status, level and construction events so that changes to these refresh it. A level
 * change also counts as a building change, so the sprite info is rebuilt.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
    public class SectorBuildingLeveledContext : SectorBuildingInfoContext
    {
        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty UpgradeAvailable = new BoolProperty();

        protected override void SubscribeBuilding(UserReadContext user, SceneObject so)
        {
            base.SubscribeBuilding(user, so);
            Subscriber.Enable(user.Workers.OnChanged);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionFinished);
        }

        protected override void UpdateDetails(UserReadContext user, SceneObject so)
        {
            // True only when every worker is free.
            var globalBuildingAvailable = user.Workers.AvailableCount == user.Workers.MaxCount;
            // The flag is set when normal or instant buying is allowed, or when buying is blocked
            // only by same-group work while some worker is busy. It is never set while the
            // building itself is in progress.
            var upgradeAvailable = so.Buyable.Status == BuyableStatus.CanBeBought 
                                   || so.Buyable.StatusForInstantBuying == BuyableStatus.CanBeBought 
                                    || !globalBuildingAvailable && so.Buyable.Status == BuyableStatus.ObjectsOfSameGroupInProgress;
            UpgradeAvailable.Set(upgradeAvailable && !so.InProgress);
        }

        protected override void ResetDetails()
        {
            Level.Set(null);
            UpgradeAvailable.Set(false);
        }

        protected override bool GetBuildingChanged(SceneObject so)
        {
            // Both calls are evaluated before the OR, so the level label is updated even when the
            // base already reports a change.
            var firstUpdate = base.GetBuildingChanged(so);
            var levelChanged = TryChangeLevel(so);
            return firstUpdate || levelChanged;
        }

        private bool TryChangeLevel(SceneObject so)
        {
            // Single-level types show no level, except the consulate, hospital and skill point
            // center.
            if (so.Type.SaleableInfo.LevelsCount == 1 && so.TypeId != BuildingTypeId.BuildingIdConsulate && so.TypeId != BuildingTypeId.BuildingIdHospital && so.TypeId != BuildingTypeId.BuildingIdSkillPointCenter)
                return Level.Set(null);
            return Level.Set(so.Level);
        }
    }
}
