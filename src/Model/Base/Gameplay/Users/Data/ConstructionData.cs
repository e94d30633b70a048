/*
 * Tracks one user's construction, troop, caravan and resource-boost state under short JSON keys,
 * and turns static level data into build and destroy durations. UpdateAcceleration sums the
 * per-level values of the user's buildings and technologies, plus artifact, skill and VIP bonuses,
 * into acceleration percentages and caravan figures. Before it stores the new percentages it
 * rescales the finish times of buildings, technologies and troop orders already in progress, so
 * the old values must still be in the fields while that runs. GetConstructionTicks and
 * GetDestructionTicks scale level durations by the stored acceleration, and the Set...Period
 * methods write the results onto an object's ConstructionInfo. The boost and worker-expiry lists
 * are edited by the add and prolong methods and scanned by GetNextEvent to produce expiry events,
 * while Update copies state from another instance and CalcHash fingerprints most fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Users.Data
{
    /// <summary>
    /// GetMiningBoost, AddMiningBoost, GetResourceMiningBoost, RemoveResourceConsumptionBoosts and
    /// the GetNextEvent scans use ResourceMiningBoosts and ResourceConsumptionBonusBoosts without
    /// null checks, so those lists must exist before these methods are called.
    /// </summary>
    public class ConstructionData : INormalizable, IUpdatable<ConstructionData>
    {
        /// <summary>
        /// Acceleration percent per troop scene-object type id. GetTroopsAcc seeds every troop type
        /// from static data with 0, and GetAccelerationCoeff treats a missing key as 0.
        /// </summary>
        [JsonAttribute("t")] public Dictionary<int, double> TroopsAcceleration;

        /// <summary>
        /// Keyed by troop group id rather than type id, and each value is capped at 100 by
        /// GetTroopsMoveToBunkerPercentage(UserReadContext).
        /// </summary>
        [JsonAttribute("tm")] public Dictionary<int, double> TroopsMoveToBunkerPercentage;

        /// <summary>
        /// Percent that shortens building durations: GetAccelerationCoeff multiplies by (100 -
        /// value) / 100, so 20 gives 0.8 of the base time.
        /// </summary>
        [JsonAttribute("b")] public double BuildingAcceleration;

        /// <summary>
        /// Same role as BuildingAcceleration, but for objects that have TechnologyInfo. It also
        /// includes artifact and skill research bonuses.
        /// </summary>
        [JsonAttribute("r")] public double ResearchAcceleration;

        /// <summary>
        /// Sum of each building level's TroopsQueueHoursLimit per key. It is null rather than empty
        /// when no building contributes.
        /// </summary>
        [JsonAttribute("j")] public Dictionary<int, double> TroopsQueueHoursLimit;

        /// <summary>
        /// One entry per additional worker, in insertion order and not sorted. Duplicates are
        /// allowed, and RemoveConstructionWorker removes an entry by exact value.
        /// </summary>
        [JsonAttribute("aw")] public List<DateTime> AdditionalWorkersExpireDateTimes = new List<DateTime>();

        /// <summary>
        /// Sum of the CaravanQuantity values from building levels and technology levels.
        /// </summary>
        [JsonAttribute("q")] public int CaravanQuantity;
        /// <summary>
        /// The static base plus the technologies' CaravanCapacityPercent values, then scaled by
        /// CaravanCapacityPercent and rounded up in UpdateAcceleration.
        /// </summary>
        [JsonAttribute("c")] public double CaravanCapacity;
        /// <summary>
        /// Sum of building percents, CaravanCapacityPercentBoost and the VIP bonus.
        /// </summary>
        [JsonAttribute("p")] public int CaravanCapacityPercent;
        /// <summary>
        /// UpdateAcceleration reads this as an input but never recomputes it. A null value adds
        /// nothing.
        /// </summary>
        [JsonAttribute("pb")] public int? CaravanCapacityPercentBoost;
        /// <summary>
        /// The static base speed scaled by CaravanSpeedPercent. For example, a base of 10 at 25
        /// percent gives 12.5.
        /// </summary>
        [JsonAttribute("s")] public double CaravanSpeed;
        [JsonAttribute("x")] public int CaravanSpeedPercent;
        [JsonAttribute("a")] public int NumberOfAllies;

        /// <summary>
        /// AddMiningBoost keeps at most one entry per BoostTypeId, and AddOrProlongBoost edits the
        /// existing entry instead of adding a second one.
        /// </summary>
        [JsonAttribute("m")] public List<ResourceMiningBoost> ResourceMiningBoosts;
        [JsonAttribute("rc")] public List<ResourceConsumptionBonusBoost> ResourceConsumptionBonusBoosts;

        /// <summary>
        /// A single flag shared by all mining boost types and set by both AddMiningBoost overloads.
        /// The three per-resource flags below are cleared separately by AddOrProlongBoost, and
        /// Update does not copy them.
        /// </summary>
        [JsonAttribute("mr")] public bool ResourceMiningBoostAutoRenewal;
        [JsonAttribute("cr")] public bool ResourceMiningBoostAutoRenewalMoney;
        [JsonAttribute("tr")] public bool ResourceMiningBoostAutoRenewalTitanite;
        [JsonAttribute("ur")] public bool ResourceMiningBoostAutoRenewalUranium;
        [JsonAttribute("br")] public bool ResourceConsumptionBonusBoostAutoRenewal;

        /// <summary>
        /// When set, GetConstructionTicks replaces the level duration of the type ids it checks
        /// with 6 seconds, before acceleration is applied, unless ignoreFastBuilding is true. The
        /// next two flags work the same way.
        /// </summary>
        [JsonAttribute("f")] public bool BuildTrooperFaster;
        [JsonAttribute("d")] public bool BuildDogFaster;
        [JsonAttribute("e")] public bool BuildReconFaster;
        [JsonAttribute("i")] public bool BuildRobotWithDiscount;

        /// <summary>
        /// Not computed here. It is only copied by Update and included in CalcHash.
        /// </summary>
        [JsonAttribute("w")] public int ConstructionWorkersCount;
        [JsonAttribute("y")] public int ActiveRepairingRobotsCount;
        /// <summary>
        /// Sum of the building levels' ConsumptionBonusPercent values, recomputed by
        /// UpdateAcceleration.
        /// </summary>
        [JsonAttribute("k")] public double ConsumptionBonusPercent;

        /// <summary>
        /// When true, GetResourceMiningBoost adds the static
        /// FreeTechnologiesReseachedMiningBonusPercent on top of the active boosts.
        /// </summary>
        [JsonAttribute("u")] public bool FreeTechnologiesResearched;

        /// <summary>
        /// The three scans share time by ref, and each can only move it earlier, so a later scan
        /// only matches items due by the time an earlier scan found. If the mining scan moves time
        /// to T-5, a consumption boost ending at T-2 is no longer due, but one ending at T-7 is,
        /// and it moves time to T-7. A worker expiry wins over a consumption boost, which wins over
        /// a mining boost, and the event carries the final time. The items that lose are reported
        /// by later calls. The method returns null when nothing is due.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var finishedMiningBoost = GetNextFinishedMiningBoost(ref time);
            var finishedConsumptionBoost = GetNextFinishedConsumptionBoost(ref time);
            var additionalWorkerExpired = GetNextExpiredAdditionalWorker(ref time);

            if (additionalWorkerExpired) return new NEventAdditionalWorkerExpired(time);
            if (finishedConsumptionBoost != null) return new NEventConsumptionBonusBoostFinished(finishedConsumptionBoost, time);
            if (finishedMiningBoost != null) return new NEventBoostFinished(finishedMiningBoost, time);

            return null;
        }

        /// <summary>
        /// Returns the first entry in list order that is strictly earlier than time, which is not
        /// necessarily the earliest one. For [T-1, T-5] it returns T-1. An entry exactly equal to
        /// time does not count.
        /// </summary>
        private bool GetNextExpiredAdditionalWorker(ref DateTime time)
        {
            if (AdditionalWorkersExpireDateTimes == null || AdditionalWorkersExpireDateTimes.Count == 0) return false;

            foreach (var finishTime in AdditionalWorkersExpireDateTimes)
            {
                if (finishTime >= time) continue;

                time = finishTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An entry with Until &lt;= time is due, and each match lowers time, so the result is the
        /// earliest due boost. For example, [T-1, T-5, T-3] moves time to T-1, then to T-5, then
        /// skips T-3, returning the boost at T-5.
        /// </summary>
        private ResourceMiningBoost GetNextFinishedMiningBoost(ref DateTime time)
        {
            ResourceMiningBoost finishedBoost = null;

            foreach (var boost in ResourceMiningBoosts)
            {
                var boostTime = boost.Until;

                if (boostTime > time) continue;

                finishedBoost = boost;
                time = boostTime;
            }

            return finishedBoost;
        }

        /// <summary>
        /// Uses the same earliest-due scan as GetNextFinishedMiningBoost, applied to the
        /// consumption boosts.
        /// </summary>
        private ResourceConsumptionBonusBoost GetNextFinishedConsumptionBoost(ref DateTime time)
        {
            ResourceConsumptionBonusBoost finishedBoost = null;

            foreach (var boost in ResourceConsumptionBonusBoosts)
            {
                var boostTime = boost.Until;

                if (boostTime > time) continue;

                finishedBoost = boost;
                time = boostTime;
            }

            return finishedBoost;
        }

        /// <summary>
        /// Lists and dictionaries are assigned by reference, so afterwards both instances share the
        /// same collections. TroopsMoveToBunkerPercentage, the per-resource renewal flags and
        /// BuildRobotWithDiscount are not copied.
        /// </summary>
        public void Update(UserEditContext user, ConstructionData other)
        {
            BuildingAcceleration = other.BuildingAcceleration;
            ResearchAcceleration = other.ResearchAcceleration;
            TroopsQueueHoursLimit = other.TroopsQueueHoursLimit;
            CaravanQuantity = other.CaravanQuantity;
            CaravanCapacity = other.CaravanCapacity;
            CaravanCapacityPercent = other.CaravanCapacityPercent;
            CaravanCapacityPercentBoost = other.CaravanCapacityPercentBoost;
            CaravanSpeed = other.CaravanSpeed;
            CaravanSpeedPercent = other.CaravanSpeedPercent;
            NumberOfAllies = other.NumberOfAllies;
            ResourceMiningBoostAutoRenewal = other.ResourceMiningBoostAutoRenewal;
            ResourceConsumptionBonusBoostAutoRenewal = other.ResourceConsumptionBonusBoostAutoRenewal;
            BuildTrooperFaster = other.BuildTrooperFaster;
            BuildDogFaster = other.BuildDogFaster;
            BuildReconFaster = other.BuildReconFaster;
            ActiveRepairingRobotsCount = other.ActiveRepairingRobotsCount;
            ConsumptionBonusPercent = other.ConsumptionBonusPercent;
            FreeTechnologiesResearched = other.FreeTechnologiesResearched;
            ConstructionWorkersCount = other.ConstructionWorkersCount;
            AdditionalWorkersExpireDateTimes = other.AdditionalWorkersExpireDateTimes;
            ResourceMiningBoosts = other.ResourceMiningBoosts;
            ResourceConsumptionBonusBoosts = other.ResourceConsumptionBonusBoosts;
            TroopsAcceleration = other.TroopsAcceleration;

            // Runs after every field is assigned, so both notifications happen with the new values
            // already in place.
            user.Construction.ResourceMiningBoostsChanged.Enqueue();
            user.Effect.MarkAsDirtyAdditionalEffects();
        }

        /// <summary>
        /// A multiply-by-397 and xor chain that depends on field order. Null collections contribute
        /// 0. TroopsMoveToBunkerPercentage, the per-resource renewal flags and
        /// BuildRobotWithDiscount are left out, so changes to them leave the hash unchanged.
        /// </summary>
        public int CalcHash()
        {
            var hash = BuildingAcceleration.GetHashCode();
            hash = hash * 397 ^ ResearchAcceleration.GetHashCode();
            hash = hash * 397 ^ CaravanQuantity;
            hash = hash * 397 ^ CaravanCapacity.GetHashCode();
            hash = hash * 397 ^ CaravanCapacityPercent;
            hash = hash * 397 ^ CaravanCapacityPercentBoost.GetHashCode();
            hash = hash * 397 ^ CaravanSpeed.GetHashCode();
            hash = hash * 397 ^ CaravanSpeedPercent;
            hash = hash * 397 ^ NumberOfAllies;
            hash = hash * 397 ^ ResourceMiningBoostAutoRenewal.GetHashCode();
            hash = hash * 397 ^ ResourceConsumptionBonusBoostAutoRenewal.GetHashCode();
            hash = hash * 397 ^ BuildTrooperFaster.GetHashCode();
            hash = hash * 397 ^ BuildDogFaster.GetHashCode();
            hash = hash * 397 ^ BuildReconFaster.GetHashCode();
            hash = hash * 397 ^ ConstructionWorkersCount;
            hash = hash * 397 ^ ActiveRepairingRobotsCount;
            hash = hash * 397 ^ ConsumptionBonusPercent.GetHashCode();
            hash = hash * 397 ^ FreeTechnologiesResearched.GetHashCode();
            // Folds the expiry times in list order, so the same times in a different order give a
            // different hash.
            hash = hash * 397 ^ (AdditionalWorkersExpireDateTimes == null ? 0 : AdditionalWorkersExpireDateTimes.Aggregate(0, (h, d) => h * 397 ^ d.GetHashCode()));
            hash = hash * 397 ^ (ResourceMiningBoosts == null ? 0 : ResourceMiningBoosts.CalcHash());
            hash = hash * 397 ^ (ResourceConsumptionBonusBoosts == null ? 0 : ResourceConsumptionBonusBoosts.CalcHash());
            // The dictionaries go through a CalcHash helper, which is given a selector that hashes
            // each entry's value.
            hash = hash * 397 ^ (TroopsAcceleration == null ? 0 : TroopsAcceleration.CalcHash(kvp => kvp.Value.GetHashCode()));
            hash = hash * 397 ^ (TroopsQueueHoursLimit == null ? 0 : TroopsQueueHoursLimit.CalcHash(kvp => kvp.Value.GetHashCode()));

            return hash;
        }

        /// <summary>
        /// New values are computed first, then in-progress work is rescaled against the old values
        /// still stored in the fields, and only then are the fields overwritten. Reversing that
        /// order would make every rescale coefficient 1.
        /// </summary>
        public void UpdateAcceleration(UserEditContext user, DateTime fromTime)
        {
            var buildingAcc = GetBuildingAcc(user);
            var researchAcc = GetResearchAcc(user);
            var troopsAcc = GetTroopsAcc(user);

            // Must run before the assignments below, because UpdateBuildings and
            // UpdateTechnologies compare against BuildingAcceleration and ResearchAcceleration.
            UpdateBuildings(user, buildingAcc, fromTime);
            UpdateTechnologies(user, researchAcc, fromTime);
            UpdateTroopsOrders(user, troopsAcc, fromTime);

            BuildingAcceleration = buildingAcc;
            ResearchAcceleration = researchAcc;
            TroopsAcceleration = troopsAcc;
            TroopsMoveToBunkerPercentage = GetTroopsMoveToBunkerPercentage(user);
            TroopsQueueHoursLimit = GetTroopsQueueLimit(user);

            NumberOfAllies = GetNumberOfAllies(user);
            CaravanQuantity = GetCaravanQuantity(user);
            // Must be assigned before CaravanCapacity, which reads it. For example, a base of 1000
            // plus 50 from technologies at 20 percent gives ceiling(1050 * 1.2) = 1260.
            CaravanCapacityPercent = GetCaravanCapacityPercent(user);
            CaravanCapacity = Math.Ceiling(GetCaravanCapacity(user) * ((100 + CaravanCapacityPercent)/100.0));
            CaravanSpeedPercent = GetCaravanSpeedPercent(user);
            CaravanSpeed = StaticData.Current.CaravanSpeed * ((100 + CaravanSpeedPercent)/100.0);
            ConsumptionBonusPercent = GetConsumptionBonusPercent(user);
        }

        /// <summary>
        /// Building info is checked first, then troops, then technology. A type with none of them
        /// keeps acc at 0 and gets a coefficient of 1. For example, an acc of 25 returns 0.75.
        /// </summary>
        private double GetAccelerationCoeff(INConstructible constructible)
        {
            var acc = 0d;
            var type = constructible.Type;

            if (type.BuildingInfo != null)
            {
                acc = BuildingAcceleration;
            }
            else if (type.TroopsInfo != null)
            {
                // TryGetValue sets acc to 0 for a troop type without an entry, so its duration is
                // not shortened.
                TroopsAcceleration.TryGetValue(type.Id, out acc);
            }
            else if (type.TechnologyInfo != null)
            {
                acc = ResearchAcceleration;
            }

            return (100 - acc) / 100;
        }

        /// <summary>
        /// Seeds every troop type with 0, then adds the values of finished buildings, artifact
        /// ConstructionSpeedBonus values, and skill training bonuses, in that order.
        /// </summary>
        private static Dictionary<int, double> GetTroopsAcc(UserReadContext user)
        {
            var result = new Dictionary<int, double>();

            foreach (var type in StaticData.Current.SceneObjectTypes)
            {
                if(type.TroopsInfo != null)
                    result[type.Id] = 0;
            }

            foreach (var building in user.Sector.Buildings)
            {
                var buildingInfo = building.Type.BuildingInfo;

                // Skips buildings that are in progress, which differs from the
                // SumAccelerationBuildings helpers, which only skip level 0.
                if( buildingInfo == null || building.InProgress)
                    continue;

                var buildingLevelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);

                if (buildingLevelInfo == null || buildingLevelInfo.TroopsAcceleration == null)
                    continue;

                foreach (var kvp in buildingLevelInfo.TroopsAcceleration)
                {
                    // Keys from building level info must already be seeded as troop type ids
                    // above, because += on a missing dictionary key throws. The artifact and skill
                    // loops below add missing keys instead.
                    result[kvp.Key] += kvp.Value;
                }
            }

            if (user.ArtifactData != null)
            {
                foreach (var kvp in user.ArtifactData.GetBonusesByAffectedTypes().Where(kvp => kvp.Value.ConstructionSpeedBonus.HasValue))
                {
                    var value = (double) kvp.Value.ConstructionSpeedBonus;
                    var key = kvp.Key;

                    if (result.ContainsKey(key))
                        result[key] += value;
                    else
                        result.Add(key, value);
                }
            }

            if (user.Skills.HasSkillData)
            {
                var bonusesPerTroop = user.Experience.GetTroopsTrainingBonus();

                if (bonusesPerTroop != null)
                {
                    foreach (var kvp in bonusesPerTroop)
                    {
                        var key = kvp.Key;
                        var boost = kvp.Value;

                        if (result.ContainsKey(key))
                            result[key] += boost;
                        else
                            result.Add(key, boost);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sums across buildings with level above 0. For example, two buildings giving 2 and 4 for
        /// the same key produce 6. Returns null when nothing was added.
        /// </summary>
        private static Dictionary<int, double> GetTroopsQueueLimit(UserReadContext user)
        {
            var result = new Dictionary<int, double>();

            foreach (var building in user.Sector.Buildings)
            {
                var buildingInfo = building.Type.BuildingInfo;
                var buildingLevel = building.Level;

                if (buildingInfo == null || buildingLevel == 0)
                    continue;

                var buildingLevelInfo = building.Type.BuildingInfo.GetLevelInfo(buildingLevel);
                var queueLimitPerTroopGroup = buildingLevelInfo.TroopsQueueHoursLimit;

                if (queueLimitPerTroopGroup == null)
                    continue;

                foreach (var kvp in queueLimitPerTroopGroup)
                {
                    var key = kvp.Key;
                    var modifier = kvp.Value;

                    if (result.ContainsKey(key))
                        result[key] += modifier;
                    else
                        result.Add(key, modifier);
                }
            }

            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// The lambda yields int?, so this resolves to the int overload of
        /// SumAccelerationBuildings.
        /// </summary>
        private static int GetBuildingAcc(UserReadContext user)
        {
            return SumAccelerationBuildings(user, bi => bi.BuildingAcceleration);
        }

        /// <summary>
        /// The explicit double local selects the double? overload. The artifact and skill bonuses
        /// are then added in percent units.
        /// </summary>
        private static double GetResearchAcc(UserReadContext user)
        {
            double result = SumAccelerationBuildings(user, bi => bi.ResearchAcceleration);

            if (user.ArtifactData != null)
            {
                result += user.ArtifactData.GetTechnologyResearchSpeedBonus();
            }

            if (user.Skills.HasSkillData)
                result += user.Experience.GetTechnologyResearchSpeedBonus(user);

            return result;
        }

        private static int GetNumberOfAllies(UserReadContext user)
        {
            return SumAccelerationBuildings(user, bi => bi.NumberOfAllies);
        }

        private static int GetCaravanQuantity(UserReadContext user)
        {
            var result = SumAccelerationBuildings(user, bi => bi.CaravanQuantity);
            result += SumAccelerationTechnologies(user, ti => ti.CaravanQuantity);
            return result;
        }

        /// <summary>
        /// Adds the technologies' CaravanCapacityPercent values directly to the static base amount.
        /// The building and boost percent is applied afterwards in UpdateAcceleration.
        /// </summary>
        private double GetCaravanCapacity(UserReadContext user)
        {
            return StaticData.Current.CaravanCapacity + SumAccelerationTechnologies(user, ti => ti.CaravanCapacityPercent);
        }

        /// <summary>
        /// An instance method because it reads CaravanCapacityPercentBoost. VIP data is added only
        /// when present.
        /// </summary>
        private int GetCaravanCapacityPercent(UserReadContext user)
        {
            var result = SumAccelerationBuildings(user, bi => bi.CaravanCapacityPercent);

            if (CaravanCapacityPercentBoost.HasValue) result += CaravanCapacityPercentBoost.Value;
            if(user.Vip.HasData)result += user.Vip.GetCaravanCapacityBonus();

            return result;
        }

        private static int GetCaravanSpeedPercent(UserReadContext user)
        {
            return SumAccelerationBuildings(user, bi => bi.CaravanSpeed) + SumAccelerationTechnologies(user, ti => ti.CaravanSpeed);
        }

        private static double GetConsumptionBonusPercent(UserReadContext user)
        {
            return SumAccelerationBuildings(user, bi => bi.ConsumptionBonusPercent);
        }

        /// <summary>
        /// Buildings at level 0 are skipped, but buildings in progress at a higher level still
        /// count. A null selector result counts as 0.
        /// </summary>
        private static double SumAccelerationBuildings(UserReadContext user, Func<BuildingLevelInfo, double?> func)
        {
            double result = 0;

            foreach (var building in user.Sector.Buildings)
            {
                var buildingInfo = building.Type.BuildingInfo;
                var buildingLevel = building.Level;

                if (buildingInfo == null || buildingLevel == 0)
                    continue;

                var buildingLevelInfo = building.Type.BuildingInfo.GetLevelInfo(buildingLevel);
                result += func(buildingLevelInfo) ?? 0;
            }

            return result;
        }

        private static int SumAccelerationBuildings(UserReadContext user, Func<BuildingLevelInfo, int?> func)
        {
            var result = 0;

            foreach (var building in user.Sector.Buildings)
            {
                var buildingInfo = building.Type.BuildingInfo;
                var buildingLevel = building.Level;

                if (buildingInfo == null || buildingLevel == 0)
                    continue;

                var buildingLevelInfo = building.Type.BuildingInfo.GetLevelInfo(buildingLevel);
                result += func(buildingLevelInfo) ?? 0;
            }

            return result;
        }

        /// <summary>
        /// Technologies whose type has no level infos are skipped as well as those at level 0, so
        /// GetLevelInfo is only called when level data exists.
        /// </summary>
        private static int SumAccelerationTechnologies(UserReadContext user, Func<TechnologyLevelInfo, int?> func)
        {
            var result = 0;

            foreach (var technology in user.Technologies.Get())
            {
                var technologyInfo = technology.Type.TechnologyInfo;
                var technologyLevel = technology.Level;

                if (technologyInfo == null || technologyLevel == 0 || technologyInfo.LevelInfos.Length == 0)
                    continue;

                var technologyLevelInfo = technology.Type.TechnologyInfo.GetLevelInfo(technologyLevel);
                result += func(technologyLevelInfo) ?? 0;
            }

            return result;
        }

        /// <summary>
        /// Returns early when the percent is unchanged. Otherwise the coefficient is (100 + new) /
        /// (100 + old). For example, an old value of 10 and a new value of 32 give 132 / 110 = 1.2,
        /// and the remaining time of each in-progress building is divided by 1.2.
        /// </summary>
        private void UpdateBuildings(UserEditContext user, double buildingAcc, DateTime fromTime)
        {
            if (Math.Abs(buildingAcc - BuildingAcceleration) <= double.Epsilon)
                return;

            var coeff = (100 + buildingAcc) / (100 + BuildingAcceleration);

            foreach (var building in user.Sector.Buildings)
            {
                if(!building.InProgress)
                    continue;

                CorrectFinishTime(building, coeff, fromTime);
            }
        }

        /// <summary>
        /// Only the part after time is rescaled. For example, at 12:00 with a finish of 13:00 and a
        /// coeff of 1.2, 60 minutes become 50, giving 12:50. A finish already before time has its
        /// negative remainder scaled too. Objects without a finish time are left unchanged.
        /// </summary>
        private static void CorrectFinishTime(INConstructible constructible, double coeff, DateTime time)
        {
            if(!constructible.ConstructionInfo.ConstructionFinishTime.HasValue)
                return;

            var oldFinishTime = constructible.ConstructionInfo.ConstructionFinishTime.Value;
            var newFinishTime = time.AddTicks((long)((oldFinishTime.Ticks - time.Ticks) * (1d/coeff)));

            constructible.ConstructionInfo.ConstructionFinishTime = newFinishTime.NormalizeTime();
        }

        /// <summary>
        /// Same rescaling as UpdateBuildings, applied to technologies in progress.
        /// </summary>
        private void UpdateTechnologies(UserEditContext user, double researchAcc, DateTime fromTime)
        {
            if (Math.Abs(researchAcc - ResearchAcceleration) <= double.Epsilon)
                return;

            var coeff = (100 + researchAcc) / (100 + ResearchAcceleration);

            foreach (var technology in user.Technologies.Get())
            {
                if(!technology.InProgress)
                    continue;

                CorrectFinishTime(technology, coeff, fromTime);
            }
        }

        /// <summary>
        /// Reads the current values through user.ConstructionData rather than this instance. There
        /// is no unchanged check, so a coefficient of 1 still rewrites and normalizes each matching
        /// order's finish time. Troop types missing from troopsAcc are left untouched.
        /// </summary>
        private void UpdateTroopsOrders(UserEditContext user, Dictionary<int, double> troopsAcc, DateTime fromTime)
        {
            var curAcc = user.ConstructionData.TroopsAcceleration;
            var ordersInProgress = user.Troops.Factory.GetOrdersInProgress();

            foreach (var kvp in troopsAcc)
            {
                double curAccForTroopsType;
                curAcc.TryGetValue(kvp.Key, out curAccForTroopsType);
                var coeff = (100 + kvp.Value)/(100 + curAccForTroopsType);

                foreach (var troopsOrder in GetOrdersByTypeId(ordersInProgress, kvp.Key))
                {
                    CorrectFinishTime(troopsOrder, coeff, fromTime);
                }
            }
        }

        /// <summary>
        /// Returns null at max level, that is, when the current level is not below the number of
        /// level infos. With 3 level infos, level 3 gets null.
        /// </summary>
        public DateTime? GetConstructionFinishTime(INConstructible c, DateTime startTime, int buildingsCount = 0)
        {
            var saleableTypeInfo = c.Type.SaleableInfo;
            var curLevel = c.ConstructionInfo.Level;
            if (curLevel < saleableTypeInfo.LevelInfos.Length)
            {
                var fTime = startTime.AddTicks(GetConstructionTicks(c, buildingsCount));
                return fTime.NormalizeTime();
            }

            return null;
        }

        /// <summary>
        /// Creates ConstructionInfo if it is missing. The start time is set before the finish time
        /// is computed, because GetConstructionFinishedTime reads the start from ConstructionInfo.
        /// The instant path stores startTime without normalizing it.
        /// </summary>
        public void SetConstructionPeriod(INConstructible c, DateTime startTime, bool instantly = false, int buildingsCount = 0)
        {
            if (c.ConstructionInfo == null)
                c.ConstructionInfo = new ConstructionObjInfo();

            c.ConstructionInfo.ConstructionStartTime = startTime;
            c.ConstructionInfo.ConstructionFinishTime = instantly ? startTime : GetConstructionFinishedTime(c, buildingsCount);
        }

        /// <summary>
        /// GetConstructionTicks as a time span.
        /// </summary>
        public TimeSpan GetConstructionTime(INConstructible c, int buildingsCount = 0, bool ignoreFastBuilding = false)
        {
            // The buildingsCount and ignoreFastBuilding arguments are passed through to
            // GetConstructionTicks.
            return new TimeSpan(GetConstructionTicks(c, buildingsCount, ignoreFastBuilding));
        }

        /// <summary>
        /// Uses the duration of the next level (curLevel + 1), applies the fast-build overrides and
        /// the bank and warehouse multiplier, then the acceleration coefficient. Returns 0 at max
        /// level.
        /// </summary>
        public long GetConstructionTicks(INConstructible c, int buildingsCount = 0, bool ignoreFastBuilding = false)
        {
            var saleableTypeInfo = c.Type.SaleableInfo;
            var curLevel = c.ConstructionInfo.Level;
            if (curLevel < saleableTypeInfo.LevelInfos.Length)
            {
                var timeToConstructionSeconds = saleableTypeInfo.GetLevelInfo(curLevel + 1).ConstructionSeconds;

                if (!ignoreFastBuilding)
                {
                    if (BuildReconFaster)
                    {
                        // The 6-second override is applied before the bank and warehouse
                        // multiplier and the acceleration, so the acceleration coefficient still
                        // shortens it.
                        if (c.Type.Id == 13 || c.Type.Id == 29)
                            timeToConstructionSeconds = 6;
                    }
                    if (BuildTrooperFaster && (c.Type.Id == 1 || c.Type.Id == 17) ||
                        BuildDogFaster && (c.Type.Id == 2 || c.Type.Id == 18))
                            timeToConstructionSeconds = 6;
                }

                if (c.Type.Id == BuildingTypeId.BuildingIdBank || c.Type.Id == BuildingTypeId.BuildingIdWarehouse)
                {
                    // The coefficient is cast to long before multiplying, so a coefficient of 2.7
                    // multiplies by 2. The default buildingsCount of 0 never triggers this.
                    if (buildingsCount > 1)
                        timeToConstructionSeconds *= (long)StaticData.Current.BankAndWarehousePriceAndTimeCoef;
                }

                double accOpp;
                // When the feature setting is on, the first level of a technology gets no research
                // acceleration.
                if (AppModel.Settings.Features.Technology.TechnologyResearchAccelerationDisabled &&
                    c.Type.TechnologyInfo != null &&
                    curLevel == 0)
                {
                    accOpp = 1;
                }
                else
                {
                    accOpp = GetAccelerationCoeff(c);
                }

                // For example, 600 seconds with a coefficient of 0.8 gives 600 * 10,000,000 * 0.8
                // = 4,800,000,000 ticks, which is 480 seconds.
                return (long)(timeToConstructionSeconds * TimeSpan.TicksPerSecond * accOpp);
            }

            return 0;
        }

        /// <summary>
        /// As with SetConstructionPeriod, the start time is set first because
        /// GetDestructionFinishedTime reads it back from ConstructionInfo.
        /// </summary>
        public void SetDestructionPeriod(INConstructible c, DateTime startTime, long? fixedSeconds = null, int buildingsCount = 0)
        {
            if (c.ConstructionInfo == null)
                c.ConstructionInfo = new ConstructionObjInfo();

            c.ConstructionInfo.ConstructionStartTime = startTime;
            c.ConstructionInfo.ConstructionFinishTime = GetDestructionFinishedTime(c, fixedSeconds, buildingsCount);
        }

        /// <summary>
        /// fixedSeconds replaces the next level's DestructionSeconds, but the result is still
        /// scaled by acceleration. For example, 100 fixed seconds with a building acceleration of
        /// 50 gives 50 seconds.
        /// </summary>
        public long GetDestructionTicks(INConstructible c, long? fixedSeconds, int buildingsCount = 0, bool ignoreFastBuilding = false)
        {
            var saleableTypeInfo = c.Type.SaleableInfo;
            var curLevel = c.ConstructionInfo.Level;
            var destructionSeconds = fixedSeconds ?? saleableTypeInfo.GetLevelInfo(curLevel + 1).DestructionSeconds;
            double? accSecInTicks = destructionSeconds * TimeSpan.TicksPerSecond;
            double? accSecWithAcceleration = accSecInTicks * GetAccelerationCoeff(c);

            return (long)accSecWithAcceleration.Value;
        }

        /// <summary>
        /// Returns null when there is no ConstructionInfo or no start time. Otherwise it returns
        /// the normalized start plus the destruction ticks.
        /// </summary>
        private DateTime? GetDestructionFinishedTime(INConstructible c, long? fixedSeconds, int buildingsCount = 0)
        {
            if (c.ConstructionInfo != null && c.ConstructionInfo.ConstructionStartTime != null)
            {
                var fTime = c.ConstructionInfo.ConstructionStartTime.Value.AddTicks(GetDestructionTicks(c, fixedSeconds, buildingsCount));
                return fTime.NormalizeTime();
            }

            return null;
        }

        /// <summary>
        /// Returns null both when there is no start time and when the object is at max level.
        /// </summary>
        private DateTime? GetConstructionFinishedTime(INConstructible c, int buildingsCount = 0)
        {
            if (c.ConstructionInfo != null && c.ConstructionInfo.ConstructionStartTime != null)
            {
                var finishTime = GetConstructionFinishTime(c, c.ConstructionInfo.ConstructionStartTime.Value, buildingsCount);

                if (finishTime == null)
                    return null;

                return finishTime.Value;
            }

            return null;
        }

        /// <summary>
        /// Creates the list on first use. Each call adds one entry, even when the date is already
        /// present.
        /// </summary>
        public void AddAdditionalConstructionWorker(DateTime until)
        {
            (AdditionalWorkersExpireDateTimes ?? (AdditionalWorkersExpireDateTimes = new List<DateTime>())).Add(until);
        }

        /// <summary>
        /// Removes only the first entry equal to until. Does nothing when the list is null or has
        /// no match.
        /// </summary>
        public void RemoveConstructionWorker(DateTime until)
        {
            if(AdditionalWorkersExpireDateTimes == null)
                return;

            AdditionalWorkersExpireDateTimes.Remove(until);
        }

        /// <summary>
        /// A null argument leaves the boosts unchanged, while an empty one clears them. The
        /// elements are copied into the existing list instance, so other holders of that list see
        /// the new contents, and the boost objects themselves are shared with the argument.
        /// </summary>
        public void UpdateResourceMiningBoosts(List<ResourceMiningBoost> miningBoosts)
        {
            if (null == miningBoosts)
                return;

            if (null == ResourceMiningBoosts)
            {
                ResourceMiningBoosts = new List<ResourceMiningBoost>();
            }

            ResourceMiningBoosts.Clear();

            foreach (var boost in miningBoosts)
            {
                ResourceMiningBoosts.Add(boost);
            }
        }

        /// <summary>
        /// Same copy semantics as UpdateResourceMiningBoosts, applied to the consumption list.
        /// </summary>
        public void UpdateResourceConsumptionBoosts(List<ResourceConsumptionBonusBoost> consumptionBonusBoosts)
        {
            if (null == consumptionBonusBoosts)
                return;

            if (null == ResourceConsumptionBonusBoosts)
            {
                ResourceConsumptionBonusBoosts = new List<ResourceConsumptionBonusBoost>();
            }

            ResourceConsumptionBonusBoosts.Clear();

            foreach (var boost in consumptionBonusBoosts)
            {
                ResourceConsumptionBonusBoosts.Add(boost);
            }
        }

        /// <summary>
        /// Returns null when all three resources are positive. Otherwise the first positive
        /// resource wins, in the order titanite, uranium, money, so money plus uranium gives
        /// uranium. Throws when there is no boost data or no positive resource.
        /// </summary>
        public BoostTypeId? GetBoostTypeId(BlackMarketItem item)
        {
            if (null != item.ResourcesBoostData)
            {
                if (item.ResourcesBoostData.Resources.Titanite > 0 && item.ResourcesBoostData.Resources.Money > 0 && item.ResourcesBoostData.Resources.Uranium > 0)
                {
                    return null;
                }
                if (item.ResourcesBoostData.Resources.Titanite > 0)
                {
                    return BoostTypeId.ResourcesTitanite;
                }
                if (item.ResourcesBoostData.Resources.Uranium > 0)
                {
                    return BoostTypeId.ResourcesUranium;
                }
                if (item.ResourcesBoostData.Resources.Money > 0)
                {
                    return BoostTypeId.ResourcesMoney;
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Throws if a boost with the same TypeId already exists. This overload adds the given
        /// instance as it is.
        /// </summary>
        public ResourceMiningBoost AddMiningBoost(ResourceMiningBoost boost, bool autoRenewal)
        {
            if (GetMiningBoost(boost.TypeId) != null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ResourceMiningBoostAlreadyActive, "Boost is already added");
            }

            ResourceMiningBoostAutoRenewal = autoRenewal;

            ResourceMiningBoosts.Add(boost);
            return boost;
        }

        /// <summary>
        /// Builds the boost from the static type, with Until set to time plus Period hours.
        /// </summary>
        public ResourceMiningBoost AddMiningBoost(DateTime time, ResourceMiningBoostType type, bool autoRenewal)
        {
            if (GetMiningBoost(type.BoostTypeId) != null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ResourceMiningBoostAlreadyActive, "Boost is already added");
            }

            var boost = new ResourceMiningBoost
            {
                TypeId = type.BoostTypeId,
                BoostPercentage = type.Percentage,
                Until = time + TimeSpan.FromHours(type.Period),
            };

            ResourceMiningBoostAutoRenewal = autoRenewal;

            ResourceMiningBoosts.Add(boost);
            return boost;
        }

        public ResourceMiningBoost GetMiningBoost(BoostTypeId id)
        {
            return ResourceMiningBoosts.FirstOrDefault(boost => boost.TypeId == id);
        }

        /// <summary>
        /// Each boost adds its percentage divided by 100 to its resource, so 25 gives 0.25. Any
        /// type other than the three resource types throws. The free-technology bonus is added once
        /// at the end.
        /// </summary>
        public Resources GetResourceMiningBoost()
        {
            var result = new Resources();
            foreach (var boost in ResourceMiningBoosts)
            {
                var percent = boost.BoostPercentage / 100.0;

                switch (boost.TypeId)
                {
                    case BoostTypeId.ResourcesTitanite:
                        result.Titanite += percent;
                        break;
                    case BoostTypeId.ResourcesUranium:
                        result.Uranium += percent;
                        break;
                    case BoostTypeId.ResourcesMoney:
                        result.Money += percent;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            var techBonus = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent;
            if (FreeTechnologiesResearched && techBonus != null)
            {
                result.Add(techBonus);
            }

            return result;
        }

        /// <summary>
        /// Only the three mining types can pass, and every other type, including consumption,
        /// returns false. A new boost needs period &lt;= BoostLimitHours. An existing boost with
        /// the same percentage also needs its extended remaining time within the limit. For
        /// example, with a limit of 72, a boost ending 60 hours from time plus 24 more gives 84,
        /// which fails. An existing boost with a different percentage always passes.
        /// </summary>
        public bool ValidateBoostActivation(DateTime time, BoostTypeId boostTypeId, int percentage, TimeSpan period)
        {
            var boostLimitHours = StaticData.Current.BoostLimitHours;

            switch (boostTypeId)
            {
                case BoostTypeId.ResourcesTitanite:
                case BoostTypeId.ResourcesUranium:
                case BoostTypeId.ResourcesMoney:

                    var resourceMiningBoost = GetMiningBoost(boostTypeId);
                    if (resourceMiningBoost == null)
                    {
                        if (period.TotalHours > boostLimitHours)
                        {
                            return false;
                        }
                    }
                    else if (resourceMiningBoost.BoostPercentage == percentage)
                    {
                        if ((resourceMiningBoost.Until + period - time).TotalHours > boostLimitHours)
                        {
                            return false;
                        }

                        if (period.TotalHours > boostLimitHours)
                        {
                            return false;
                        }
                    }

                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// With the same percentage, the boost is extended from its current Until. With a different
        /// one, it restarts from time. For example, with Until at 10:00, time at 08:00 and a 2-hour
        /// period, this gives 12:00 or 10:00 respectively. Renewal flags are cleared and the new
        /// Until is returned. Other boost types throw.
        /// </summary>
        public DateTime AddOrProlongBoost(DateTime time, BoostTypeId boostTypeId, int percentage, TimeSpan period)
        {
            switch (boostTypeId)
            {
                case BoostTypeId.ResourcesConsumptionMoney:
                    // The lookup uses the fixed money consumption id, which is the only
                    // consumption type this case accepts.
                    var boost = GetActiveConsumptionBonusBoost(BoostTypeId.ResourcesConsumptionMoney);
                    if (boost == null)
                    {
                        boost = new ResourceConsumptionBonusBoost
                        {
                            TypeId = boostTypeId,
                            BoostPercentage = percentage,
                            Until = time + period,
                        };

                        ResourceConsumptionBonusBoosts.Add(boost);
                    }
                    else
                    {
                        if (boost.BoostPercentage == percentage)
                        {
                            boost.Until = boost.Until + period;
                        }
                        else
                        {
                            boost.BoostPercentage = percentage;
                            boost.Until = time + period;
                        }
                    }

                    ResourceConsumptionBonusBoostAutoRenewal = false;
                    return boost.Until;

                case BoostTypeId.ResourcesTitanite:
                case BoostTypeId.ResourcesUranium:
                case BoostTypeId.ResourcesMoney:

                    var miningBoost = GetMiningBoost(boostTypeId);
                    if (miningBoost == null)
                    {
                        miningBoost = new ResourceMiningBoost
                        {
                            TypeId = boostTypeId,
                            BoostPercentage = percentage,
                            Until = time + period,
                        };

                        ResourceMiningBoosts.Add(miningBoost);
                    }
                    else
                    {
                        if (miningBoost.BoostPercentage == percentage)
                        {
                            miningBoost.Until = miningBoost.Until + period;
                        }
                        else
                        {
                            miningBoost.BoostPercentage = percentage;
                            miningBoost.Until = time + period;
                        }
                    }

                    // Only the flag for the prolonged resource is cleared. The shared
                    // ResourceMiningBoostAutoRenewal flag is left as it is.
                    switch (boostTypeId)
                    {
                        case BoostTypeId.ResourcesMoney:
                            ResourceMiningBoostAutoRenewalMoney = false;
                            break;
                        case BoostTypeId.ResourcesUranium:
                            ResourceMiningBoostAutoRenewalUranium = false;
                            break;
                        case BoostTypeId.ResourcesTitanite:
                            ResourceMiningBoostAutoRenewalTitanite = false;
                            break;
                    }

                    return miningBoost.Until;
                default:
                    throw new ClientLogicException("Invalid boost type!");
            }
        }

        /// <summary>
        /// Throws if a consumption boost of the same type exists. Otherwise it adds a new one
        /// lasting Period hours from time and sets the shared consumption renewal flag.
        /// </summary>
        public ResourceConsumptionBonusBoost AddConsumptionBonusBoost(DateTime time, ResourceConsumptionBonusBoostType type, bool autoRenewal)
        {
            if (GetActiveConsumptionBonusBoost(type.BoostTypeId) != null)
            {
                throw new ClientLogicException(ErrorCode.Boost_ResourceConsumptionBonusBoostAlreadyActive, "Boost is already added");
            }

            var boost = new ResourceConsumptionBonusBoost
            {
                TypeId = type.BoostTypeId,
                BoostPercentage = type.Percentage,
                Until = time + TimeSpan.FromHours(type.Period),
            };

            ResourceConsumptionBonusBoostAutoRenewal = autoRenewal;

            ResourceConsumptionBonusBoosts.Add(boost);
            return boost;
        }

        /// <summary>
        /// Returns the first boost with a matching type, or null when the list is null or empty. It
        /// does not compare Until with any time.
        /// </summary>
        public ResourceConsumptionBonusBoost GetActiveConsumptionBonusBoost(BoostTypeId id)
        {
            if (null == ResourceConsumptionBonusBoosts || ResourceConsumptionBonusBoosts.Count == 0)
                return null;

            return ResourceConsumptionBonusBoosts.FirstOrDefault(boost => boost.TypeId == id);
        }

        public void RemoveResourceConsumptionBoosts()
        {
            ResourceConsumptionBonusBoosts.Clear();
        }

        /// <summary>
        /// Returns the first consumption boost of any type, or null when there are none.
        /// </summary>
        public ResourceConsumptionBonusBoost GetActiveConsumptionBonusBoost()
        {
            return null != ResourceConsumptionBonusBoosts && ResourceConsumptionBonusBoosts.Count > 0
                ? ResourceConsumptionBonusBoosts.FirstOrDefault()
                : null;
        }

        private static TroopsOrder[] GetOrdersByTypeId(TroopsOrder[] orders, int typeId)
        {
            return orders.Where(to => to.TypeId == typeId).ToArray();
        }

        /// <summary>
        /// Seeds 0 for every troop group id, skips buildings where BuildingInProgress() is true,
        /// sums each level's values per group, then caps each sum at 100. For example, 60 plus 50
        /// for one group becomes 100.
        /// </summary>
        public Dictionary<int, double> GetTroopsMoveToBunkerPercentage(UserReadContext gameData)
        {
            var result = new Dictionary<int, double>();

            foreach (var sceneType in StaticData.Current.SceneObjectTypes)
            {
                if(sceneType.TroopsInfo != null)
                    result[(int)sceneType.TroopsInfo.GroupId] = 0;
            }

            foreach (var building in gameData.Sector.Buildings)
            {
                var buildingInfo = building.Type.BuildingInfo;

                if (buildingInfo == null || building.BuildingInProgress())
                    continue;

                var buildingLevelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);

                if (buildingLevelInfo == null || buildingLevelInfo.TroopsMovedToBunkerAfterFinished == null)
                    continue;

                foreach (var kvp in buildingLevelInfo.TroopsMovedToBunkerAfterFinished)
                {
                    if (result.ContainsKey(kvp.Key))
                        result[kvp.Key] += kvp.Value;
                    else
                        result[kvp.Key] = kvp.Value;
                }
            }

            // The keys are copied first so the dictionary is not written while its Keys collection
            // is being enumerated.
            var keys = new List<int>();
            foreach (var key in result.Keys)
            {
                keys.Add(key);
            }

            foreach (var key in keys)
            {
                var val = result[key];
                result[key] = Math.Min(100, val);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when the stored map is null or has no entry for the group.
        /// </summary>
        public double GetTroopsMoveToBunkerPercentage(int groupId)
        {
            if (TroopsMoveToBunkerPercentage == null)
                return 0;

            double value;

            return TroopsMoveToBunkerPercentage.TryGetValue(groupId, out value)
                ? value
                : 0;
        }
    }
}
