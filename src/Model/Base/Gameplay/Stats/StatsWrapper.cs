/*
 * Accumulates the user's gameplay statistics as counters in the StatsData it inherits: mined
 * resources, finished buildings and technologies, reinforcement troops, caravans, and troops built
 * by kind and by group. Most recording methods have a cancel counterpart that moves the same
 * counter back. Troop cancels do this by feeding negated counts through the same TroopsBuilt path.
 * The constructor runs ProcessSocialAchievements once the base class has been built from the user.
 */
namespace Assets.Model.Base.Gameplay.Stats
{
    using System;
    using System.Linq;

    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Common.SceneObjects;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Base.Gameplay.Misc.FreeGifts;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.Model.Base.Gameplay.Users;

    public class StatsWrapper : StatsWrapperReadOnly
    {
        public StatsWrapper(User user)
            : base(user)
        {
            // Runs after the base constructor, so anything that constructor prepared from the user
            // is already in place.
            ProcessSocialAchievements();
        }

        public FreeGiftsInfo FreeGifts
        {
            get { return this.StatsData.FreeGifts; }
            set { this.StatsData.FreeGifts = value; }
        }

        #region Methods

        public int PowderedInventoryItems
        {
            get { return this.StatsData.PowderedInventoryItems; }
            set { this.StatsData.PowderedInventoryItems = value; }
        }

        public void MinedResources(Resources res)
        {
            // Before the amount is added to the running total, Threshold is applied to res with an
            // empty Resources and Resources.GetMaxValue() as the limits.
            res.Threshold(new Resources(), Resources.GetMaxValue());
            this.StatsData.MinedResources.Add(res);
        }

        public void ObjectFinished(SceneObject sceneObject)
        {
            var level = sceneObject.Level;
            // Only completed levels are counted. A level of 0 or an object still in progress is
            // rejected before any counter changes.
            if (level == 0 || sceneObject.InProgress)
                throw new InvalidOperationException("Object has zero level or is constructing");
            var isBuilding = sceneObject.BuildingInfo != null;
            var isFunctionalBuilding = isBuilding && sceneObject.Type.BuildingInfo.IsFunctional;
            var isTechnology = sceneObject.TechnologyInfo != null;
            if (!isTechnology && !isBuilding)
                throw new ArgumentException("Method could be called for buildings or technologies only", "sceneObject");
            // Level 1 counts as a first finish and any higher level counts as an upgrade. For
            // example, level 3 gives isUpgrading true.
            var isUpgrading = level > 1;
            if (level == 2)
            {
                // For these three type ids, reaching level 2 is still counted as a finish rather
                // than an upgrade.
                if (sceneObject.TypeId == 106 || sceneObject.TypeId == 102 || sceneObject.TypeId == 104)
                    isUpgrading = false;
            }
            if (isBuilding)
            {
                if (isFunctionalBuilding && !isUpgrading)
                    this.StatsData.FunctionalBuildingsFinished++;
                if (isFunctionalBuilding)
                {
                    if (isUpgrading)
                        this.StatsData.FunctionalBuildingsUpgraded++;
                }
                else
               {
                    // Non-functional buildings never check isUpgrading. Every completed level,
                    // upgrade or not, adds one to either the defensive or the decor counter.
                    var info = sceneObject.Type.BuildingInfo;
                    // The turret id lists are checked only when DefensiveKind is non-null. A
                    // building with no defensive kind always counts as decor.
                    if (info.DefensiveKind != null && (info.DefensiveKind == DefensiveKind.Gate || info.DefensiveKind == DefensiveKind.Wall || info.DefensiveKind == DefensiveKind.Tower
                            || info.DefensiveKind == DefensiveKind.DefenseObjects || info.DefensiveKind == DefensiveKind.Robot || BuildingTypeId.BuildingIdsTurrets.Contains(sceneObject.TypeId)
                            || BuildingTypeId.BuildingIdsMissileTurrets.Contains(sceneObject.TypeId)))
                        this.StatsData.DefensiveBuildingsFinished++;
                    else
                        this.StatsData.DecorBuildingsFinished++;
                }
            }
            // This check is independent of the building branch. An object carrying both building
            // and technology info updates both sets of counters.
            if (isTechnology)
                if (isUpgrading)
                    this.StatsData.TechnologiesUpgraded++;
                else
                    this.StatsData.TechnologiesLearned++;
        }

        public void ReinforcementSent(Troops troops)
        {
            // This is the only recorder here that tolerates missing stats data. It returns without
            // counting instead.
            if (this.StatsData == null)
                return;
            this.StatsData.ReinforcementTroopsSent += troops.Capacity();
        }

        public void ReinforcementCanceled(Troops troops)
        {
            // Subtracts the total unit count, summed over every troop type in the group.
            this.StatsData.ReinforcementTroopsSent -= troops.CountByType.Sum(pair => pair.Value);
        }

        public void TroopsBuilt(Troops troops)
        {
            // Looks up each troop type and sends its count through the per-type overload, so every
            // entry lands in one kind counter and one group counter.
            foreach (var pair in troops.CountByType)
                this.TroopsBuilt(StaticData.GetObjectType(pair.Key), pair.Value);
        }

        public void TroopsBuiltCanceled(Troops troops)
        {
            // Passing the negated count makes the per-type overload decrease exactly the counters
            // that building increased.
            foreach (var pair in troops.CountByType)
                this.TroopsBuilt(StaticData.GetObjectType(pair.Key), -pair.Value);
        }

        public void CaravanSended()
        {
            this.StatsData.CaravansSent++;
        }

        public void CaravanCanceled()
        {
            this.StatsData.CaravansSent--;
        }

        /// <summary>
        /// Each call moves two counters by count: one chosen by kind and one by group. The paired
        /// groups, such as Infantry and Infantry2, share a counter. For example, 5 units of a
        /// Recon, Armoured2 type add 5 to ReconTroopsBuilt and 5 to ArmouredTroopsBuilt. An unknown
        /// kind throws before anything changes. An unknown group throws after the kind counter has
        /// already moved.
        /// </summary>
        public void TroopsBuilt(SceneObjectType type, long count)
        {
            switch (type.TroopsInfo.KindId)
            {
                case TroopsKindId.Attacking:
                    this.StatsData.AttackingTroopsBuilt += count;
                    break;
                case TroopsKindId.Defensive:
                    this.StatsData.DefensiveTroopsBuilt += count;
                    break;
                case TroopsKindId.Recon:
                    this.StatsData.ReconTroopsBuilt += count;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (type.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    this.StatsData.InfantryTroopsBuilt += count;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    this.StatsData.ArtilleryTroopsBuilt += count;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    this.StatsData.ArmouredTroopsBuilt += count;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    this.StatsData.AerospaceTroopsBuilt += count;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
