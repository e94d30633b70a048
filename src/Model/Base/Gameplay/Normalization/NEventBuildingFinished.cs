/*
 * Completes a building's construction event. A broken building that finishes is only repaired and
 * keeps its level. Any other finish goes through the base construction step, which raises the
 * level, and then awards stats, experience, local storage, quest progress and global events. Both
 * paths then recompute construction acceleration at the event time and refresh workers, buying
 * state and the sector's building-finished queue.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests.Completions;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventBuildingFinished : NEventConstruction
    {
        private readonly SceneObject _building;
        
        public NEventBuildingFinished(SceneObject building, DateTime finishTime) : base(building, finishTime)
        {
            _building = building;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            // The repair path needs a breakable type, a building already built (level above zero)
            // and the Broken flag. It leaves the level unchanged and gives no notification or
            // bonus.
            if (_building.Type.BuildingInfo.CanBeBroken && _building.Level > 0 && _building.BuildingInfo.Broken)
            {
                _building.ConstructionInfo.ConstructionStartTime = null;
                _building.ConstructionInfo.ConstructionFinishTime = null;
                _building.BuildingInfo.Broken = false;
                _building.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            }
            else
            {
                base.PostProcess(user, fromTime);

                // InstantFinish is a one-shot flag: it is cleared here and suppresses the
                // completion notification for this finish only.
                if (_building.ConstructionInfo.InstantFinish)
                {
                    _building.ConstructionInfo.InstantFinish = false;
                }
                else
                {
                    user.Notifications.BuildingCompleted(_building, Time);
                }

                var notApplyBonusForBuilding = _building.Type.BuildingInfo != null && _building.Type.BuildingInfo.NotApplyBonusForBuilding;
                // Bonuses are withheld for types flagged NotApplyBonusForBuilding and for type ids
                // the user has deleted before, so rebuilding a deleted type earns no stats or
                // experience again.
                var buildingDeletedByUser = user.Sector.BuildingsDeletedByUserTypeIds != null && user.Sector.BuildingsDeletedByUserTypeIds.Contains(_building.TypeId);
                if (!notApplyBonusForBuilding && !buildingDeletedByUser)
                {
                    user.Stats.ObjectFinished(_building);
                    user.Experience.AddPointsForObject(_building);
                }

                if (AppModel.Settings.Features.LocalStorage.Enabled)
                {
                    // Level already holds the new level because base.PostProcess ran above. An
                    // empty storage is created only when that level has a limit and the building
                    // has none yet.
                    var levelInfo = _building.Type.BuildingInfo.GetLevelInfo(_building.Level);
                    if (levelInfo.LocalStorageLimit != null && _building.BuildingInfo.LocalStorage == null)
                    {
                        _building.BuildingInfo.LocalStorage = new Common.Resources();
                    }
                }
                QuestCompletionByBuilding.TryComplete(user, _building.TypeId, _building.Level);
                user.GlobalEvents.BuildingFinished(_building);
            }

            user.ConstructionData.UpdateAcceleration(user, Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
            user.Sector.OnBuildingFinished.Enqueue(_building);
        }
    }
}
