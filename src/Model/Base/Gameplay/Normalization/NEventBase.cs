/*
 * Base of the normalization events. Process clamps the event time, then runs the PreProcess hook,
 * the subclass's NormalizeResources from fromTime to Time, and the PostProcess hook, in that
 * order. Static helpers supply what NormalizeResources needs: sector mining rates and storage
 * limits, troop upkeep with bonuses, hours until money runs out, local storage filling, and the
 * final clip to limits that also corrects the mined tally.
 */
namespace Assets.Model.Base.Gameplay.Normalization {
    using System;
    using Assets.Dependencies.Logging;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using Common;
    using Common.SceneObjects;
    using Common.SceneObjects.Info;
    using Common.SceneObjectTypes.Info;
    using Static;

    using Json;
    using U = Users;
    using C = System.Collections.Generic;
    using UU = Assets.Model.Base.Gameplay.Units;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed.")]
    public abstract class NEventBase : INEvent {
        /// <summary>
        /// Static, so every subclass logs through this one logger tied to NEventBase.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Private setter; only NormalizeTime moves it, so later steps and subclasses see the
        /// clamped value.
        /// </summary>
        public DateTime Time { get; private set; }

        protected abstract void NormalizeResources(UserEditContext user, DateTime fromTime, DateTime toTime);

        protected NEventBase(DateTime time) {
            Time = time;
        }

        /// <summary>
        /// Order matters: the clamp comes first so NormalizeResources never gets a toTime before
        /// fromTime, and PostProcess runs on resources already brought up to Time.
        /// </summary>
        public void Process(UserEditContext user, DateTime fromTime) {
            NormalizeTime(user, fromTime);
            PreProcess(user, fromTime);
            NormalizeResources(user, fromTime, Time);
            PostProcess(user, fromTime);
        }

        protected virtual void PreProcess(UserEditContext user, DateTime fromTime) {}
        protected virtual void PostProcess(UserEditContext user, DateTime fromTime) {}

        protected void NormalizeTime(UserEditContext user, DateTime fromTime) {
            // Example: an event at 10:00 processed for a user already normalized to 10:05 is
            // logged and moved to 10:05, so NEvent sees a zero-hour span and adds nothing.
            if (fromTime > Time) {
                Log.WarnFormat("Normalization event is processed with time less than current user's normalization time:\r\n" + "{0} < {1}\r\n" + "\t{2}'\r\n" + "\t{3} {4}", Time, fromTime, user.Id, GetType().Name, JsonMain.ToJsonStr(this, false));
                Time = fromTime;
            }
        }

        /// <summary>
        /// Builds the sector's hourly rates and storage limits from active buildings in two passes.
        /// The first sums mining acceleration and storage limits of buildings not marked broken;
        /// the second turns each building's level rate into an accelerated, bonus- and
        /// degradation-adjusted rate. MiningPerHour holds only the positive parts, RealPerHour the
        /// net rate. When excludeLocalStorage is true, a share of mining moves into
        /// LocalStorageBuildings and out of MiningPerHour.
        /// </summary>
        public static SectorResources CalculateSectorResources(UserReadContext user, DateTime time, bool excludeLocalStorage = false) {
            var sectorResources = new SectorResources();
            Resources userAdditionalAccel = GetAdditionalAcceleration(user);
            double miningDegradationKoeff = GetMiningDegradationKoeff(user, time);

            // The artifact bonus is a percent: 20 gives a factor of 0.8, applied later to the
            // money of consuming buildings; without artifact data the factor is 1.
            double consumptionBonus = user.ArtifactData != null ? 1d - user.ArtifactData.GetResourcesConsumptionBonus() / 100d : 1d;

            Resources resourcesConsumption = new Resources();
            var buildings = user.Sector.GetActiveBuildings().Select(activeBuilding => new {
                Building = activeBuilding,
                Info = activeBuilding.Type.BuildingInfo.GetLevelInfo(activeBuilding.Level)
            }).ToArray();

            sectorResources.Limit = new Resources();
            sectorResources.MiningPerHour = new Resources();
            if (excludeLocalStorage) {
                sectorResources.LocalStorageBuildings = new C.List<LocalStorageBuilding>();
            }
            // Starts at 1 in the first four slots so building accelerations add onto a base of
            // one.
            Resources buildingAccel = new Resources(1, 1, 1, 1, 0, 0, 0);
            foreach (var b in buildings) {
                if (b.Building.BuildingInfo != null && b.Building.BuildingInfo.Broken) {
                    continue;
                }

                Resources miningAcceleration = b.Info.MiningAcceleration;
                if (miningAcceleration != null) {
                    buildingAccel.Add(miningAcceleration);
                }

                Resources limit = b.Info.StorageLimit;
                if (limit != null) {
                    sectorResources.Limit.Add(limit);
                }
            }
            
            if (userAdditionalAccel == null) {
                userAdditionalAccel = new Resources();
            }
            // Extra boosts are fractions, so adding 1 turns a 0.1 boost into 1.1 for titanite,
            // uranium and money.
            Resources sectorAddAccel = Resources.FromTUM(userAdditionalAccel.Titanite + 1, userAdditionalAccel.Uranium + 1, userAdditionalAccel.Money + 1);
            
            // апплим аксель, аддитивно
            buildingAccel.Accelerate(sectorAddAccel);

            // считаем реальные получаемые/тратимые ресурсы
            sectorResources.RealPerHour = new Resources();
            sectorResources.RealPerHourWithoutStorage = new Resources();
            foreach (var b in buildings) {
                Resources sceneResRate = b.Info.Resources;
                
                if (sceneResRate == null) {
                    continue;
                }

                // Works on a clone so the multiplications below leave the level info untouched.
                sceneResRate = sceneResRate.Clone();
                Resources resourcesForMining = Resources.Accelerate(sceneResRate, buildingAccel);

                resourcesConsumption.Add(GetConsumptionParts(sceneResRate));
                
                // деградация и бонус потребления ресурсов
                if (resourcesForMining.IsNegative()) {
                    resourcesForMining.Money *= consumptionBonus;
                } else {
                    // деградацию применяем к добыче только урана и титана
                    resourcesForMining.Uranium *= miningDegradationKoeff;
                    resourcesForMining.Titanite *= miningDegradationKoeff;
                }

                Resources miningPerHour = GetMiningParts(resourcesForMining);
                sectorResources.RealPerHourWithoutStorage.Add(resourcesForMining);
                // With factor 0.3 and 100 money mined, 30 per hour goes to the building's own
                // storage and 70 stays in MiningPerHour; RealPerHourWithoutStorage has already
                // taken the undivided rate.
                if (excludeLocalStorage && b.Info.LocalStorageLimit != null) {
                    sectorResources.LocalStorageBuildings.Add(new LocalStorageBuilding(b.Building, Resources.Scale(miningPerHour, AppModel.Settings.Features.LocalStorage.LocalStorageFactor), b.Info.LocalStorageLimit));
                    miningPerHour.Scale(1 - AppModel.Settings.Features.LocalStorage.LocalStorageFactor);
                    resourcesForMining.ThresholdMax(miningPerHour);
                }

                sectorResources.MiningPerHour.Add(miningPerHour);
                sectorResources.RealPerHour.Add(resourcesForMining);
            }

            // нижние и верхние границы для добычи
            if (miningDegradationKoeff < 1d) {
                // Floors and caps apply only while degraded. Example: minimum 10, factor 0.5,
                // degraded uranium 8: undegraded 16 reaches the minimum, so uranium is raised to
                // 10 and RealPerHour gains the 2; at 4 (undegraded 8) it stays. The cap applies
                // only at the lowest factor, 0.25.
                var minDegradationMiningValue = StaticData.Current.MinDegradationMiningValue;
                var maxDegradationMiningValue = StaticData.Current.MaxDegradationMiningValue;
                if (sectorResources.MiningPerHour.Uranium < minDegradationMiningValue && sectorResources.MiningPerHour.Uranium / miningDegradationKoeff >= minDegradationMiningValue) {
                    var drift = minDegradationMiningValue - sectorResources.MiningPerHour.Uranium;
                    sectorResources.MiningPerHour.Uranium = minDegradationMiningValue;
                    sectorResources.RealPerHour.Uranium += drift;
                }

                if (sectorResources.MiningPerHour.Titanite < minDegradationMiningValue && sectorResources.MiningPerHour.Titanite / miningDegradationKoeff >= minDegradationMiningValue) {
                    var drift = minDegradationMiningValue - sectorResources.MiningPerHour.Titanite;
                    sectorResources.MiningPerHour.Titanite = minDegradationMiningValue;
                    sectorResources.RealPerHour.Titanite += drift;
                }

                // верхняя граница применяется, только если деградация еще идет
                if (Math.Abs(miningDegradationKoeff - 0.25) < double.Epsilon) {
                    if (sectorResources.MiningPerHour.Uranium > maxDegradationMiningValue) {
                        var excess = sectorResources.MiningPerHour.Uranium - maxDegradationMiningValue;
                        sectorResources.MiningPerHour.Uranium = maxDegradationMiningValue;
                        sectorResources.RealPerHour.Uranium -= excess;
                    }

                    if (sectorResources.MiningPerHour.Titanite > maxDegradationMiningValue) {
                        var excess = sectorResources.MiningPerHour.Titanite - maxDegradationMiningValue;
                        sectorResources.MiningPerHour.Titanite = maxDegradationMiningValue;
                        sectorResources.RealPerHour.Titanite -= excess;
                    }
                }
            }

            // очень важно! в лимитах может быть 0, поэтому руками!
            if (Math.Abs(sectorResources.Limit.Uranium) <= double.Epsilon) {
                // A zero limit becomes 1000 before AdditionalStorage is added, so with an extra
                // 500 a sector with no storage limits gets 1500.
                sectorResources.Limit.Uranium = 1000;
            }

            if (Math.Abs(sectorResources.Limit.Titanite) <= double.Epsilon) {
                sectorResources.Limit.Titanite = 1000;
            }

            if (Math.Abs(sectorResources.Limit.Money) <= double.Epsilon) {
                sectorResources.Limit.Money = 1000;
            }

            if (Math.Abs(sectorResources.Limit.Biochips) <= double.Epsilon) {
                sectorResources.Limit.Biochips = 1000;
            }

            var additionalStorage = StaticData.Current.AdditionalStorage;
            // плюсуем базовый лимит
            sectorResources.Limit.Uranium += additionalStorage;
            sectorResources.Limit.Titanite += additionalStorage;
            sectorResources.Limit.Money += additionalStorage;
            sectorResources.Limit.Biochips += additionalStorage;

            // Set to double.MaxValue, so no finite amount of these three exceeds its limit.
            sectorResources.Limit.GoldMoney = double.MaxValue;
            sectorResources.Limit.BlackCrystals = double.MaxValue;
            sectorResources.Limit.ConstructionItems = double.MaxValue;
            return sectorResources;
        }

        /// <summary>
        /// Keeps only the negative money, uranium and titanite, e.g. money -5 and uranium 10 give
        /// money -5, uranium 0.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed.")]
        private static Resources GetConsumptionParts(Resources r) {
            return new Resources(0, r.Money < 0 ? r.Money : 0, r.Uranium < 0 ? r.Uranium : 0, r.Titanite < 0 ? r.Titanite : 0, 0, 0, 0);
        }

        /// <summary>
        /// Mirror of GetConsumptionParts, keeping only positive values.
        /// </summary>
        private static Resources GetMiningParts(Resources r) {
            return new Resources(0, r.Money > 0 ? r.Money : 0, r.Uranium > 0 ? r.Uranium : 0, r.Titanite > 0 ? r.Titanite : 0, 0, 0, 0);
        }

        /// <summary>
        /// Counts calendar days since the last sign-in, not 24-hour spans: signing in at 23:00 and
        /// normalizing at 01:00 three dates later gives 3 and factor 0.75; up to 2 days gives 1, 4
        /// gives 0.5, 5 or more 0.25.
        /// </summary>
        private static double GetMiningDegradationKoeff(UserReadContext user, DateTime dateTime) {
            int daysDiff = (int)(dateTime.Date - user.Stats.LastSignInTime.Date).TotalDays;
            if (daysDiff <= 2) {
                return 1;
            }

            if (daysDiff == 3) {
                return 0.75;
            }

            if (daysDiff == 4) {
                return 0.5;
            }
            return 0.25;
        }

        /// <summary>
        /// Gathers every troop the user pays for: those at home, those carried in the user's own
        /// units, and the user's support troops riding in units owned by others. Units with a
        /// pending departure back are skipped.
        /// </summary>
        public static Resources CalculateTroopsResources(UserReadContext user) {
            // Складываем войска со своих юнитов
            // Складываем войска со своих юнитов в саппорте + войска саппорта
            // Получаем войска пользователя

            var troops = new Troops.Troops();
            troops.AddTroops(user.Troops.Get());

            foreach (var unit in user.Units.Get()) {
                if (unit.TroopsPayload == null || unit.StatePendingDepartureBack != null) {
                    continue;
                }

                if (unit.OwnerUserId == user.Id) {
                    troops.AddTroops(unit.TroopsPayload.Troops);
                } else {
                    UU.Payloads.SupportTroops supportTroops = unit.TroopsPayload.GetSupportTroops(user.Id);
                    if (supportTroops != null) {
                        troops.AddTroops(supportTroops.Troops);
                    }
                }
            }

            return CalculateTroopsResources(user, troops);
        }

        /// <summary>
        /// Returns zero unless the summed upkeep has a negative part. Otherwise artifact, skill and
        /// construction bonus percents cut the upkeep; with consumption boosts enabled they act
        /// together and an active boost multiplies on top, so 10 + 10 percent and a 20 percent
        /// boost give 0.8 × 0.8 = 0.64 of the upkeep; without the feature the boost is ignored.
        /// </summary>
        public static Resources CalculateTroopsResources(UserReadContext user, Troops.Troops troops) {
            var result = CalculatePureTroopsConsumption(troops);
            if (!result.IsNegative() && result.Money >= 0) {
                result = new Resources();
            } else {
                double consumptionBonus = 0;
                if (user.ArtifactData != null) {
                    consumptionBonus = user.ArtifactData.GetResourcesConsumptionBonus();
                }

                if (user.Skills.HasSkillData) {
                    consumptionBonus += user.Experience.GetResourcesConsumptionBonus();
                }

                var constructionData = user.ConstructionData;
                if (AppModel.Settings.Features.ConsumptionBoostsEnabled) {
                    result.Scale(1 - (consumptionBonus + constructionData.ConsumptionBonusPercent) / 100d);
                    var bonusBoost = constructionData.GetActiveConsumptionBonusBoost();
                    if (bonusBoost != null) {
                        result.Scale(1 - bonusBoost.BoostPercentage / 100d);
                    }
                } else {
                    consumptionBonus += constructionData.ConsumptionBonusPercent;
                    result.Scale(1 - consumptionBonus / 100d);
                }
            }
            return result;
        }

        public static Resources CalculatePureTroopsConsumption(Troops.Troops troops) {
            return CalculatePureTroopsConsumption(troops.CountByType);
        }

        /// <summary>
        /// Multiplies each type's level-1 upkeep by its count; types with no resource data add
        /// nothing, and an empty dictionary gives zero resources.
        /// </summary>
        public static Resources CalculatePureTroopsConsumption(C.Dictionary<int, long> troops) {
            Resources consuption = new Resources();
            foreach (var kv in troops) {
                var sot = StaticData.GetObjectType(kv.Key);
                long count = kv.Value;
                var res = sot.TroopsInfo.GetLevelInfo(1).Resources;
                if (res != null) {
                    consuption.Add(Resources.Scale(res, count));
                }
            }
            return consuption;
        }

        /// <summary>
        /// Starts from the construction mining boost and adds artifact and VIP bonuses, which
        /// arrive as percents and are scaled by 0.01, so 15 becomes 0.15. The VIP bonus counts only
        /// with an active VIP state.
        /// </summary>
        private static Resources GetAdditionalAcceleration(UserReadContext user) {
            Resources resourceMiningBoost = user.ConstructionData.GetResourceMiningBoost();
            if (user.ArtifactData != null) {
                var artifactBonus = user.ArtifactData.GetResourceMiningBonus();
                artifactBonus.Scale(0.01);
                resourceMiningBoost = resourceMiningBoost.Add(artifactBonus);
            }

            if (user.Vip.HasData && user.Vip.ActiveState != null) {
                var vipBonus = user.Vip.GetResourcesMiningBonus();
                vipBonus.Scale(0.01);
                resourceMiningBoost = resourceMiningBoost.Add(vipBonus);
            }

            return resourceMiningBoost;
        }

        /// <summary>
        /// The part of the threshold result above the raw balance after the call, in money, uranium
        /// and titanite, is taken back out of minedResources so stats count only what was kept.
        /// With local storage on, each building's storage is clamped between zero and its limit in
        /// place, and the amount cut off is subtracted the same way: 120 stored money under a limit
        /// of 100 removes 20 from the tally.
        /// </summary>
        protected static void ApplyThreshold(U.ResourceWrapper resources, SectorResources sectorResources, Resources minedResources) {
            // apply threshold
            var thresholdDif = resources.Threshold(sectorResources.Limit);
            if (thresholdDif.Capacity() > resources.Raw.Capacity()) {
                thresholdDif.Substract(resources.Raw);
                if (thresholdDif.Money > 0) {
                    minedResources.Money -= thresholdDif.Money;
                }

                if (thresholdDif.Uranium > 0) {
                    minedResources.Uranium -= thresholdDif.Uranium;
                }

                if (thresholdDif.Titanite > 0) {
                    minedResources.Titanite -= thresholdDif.Titanite;
                }
            }

            
            if (AppModel.Settings.Features.LocalStorage.Enabled) {
                foreach (LocalStorageBuilding building in sectorResources.LocalStorageBuildings) {
                    Resources localStorageBuilding = building.Building.BuildingInfo.LocalStorage;
                    Resources localStorageBuildingRaw = localStorageBuilding.Clone();
                    localStorageBuilding.Threshold(new Resources(), building.Limit);
                    if (localStorageBuildingRaw.Capacity() > localStorageBuilding.Capacity()) {
                        localStorageBuildingRaw.Substract(localStorageBuilding);
                        if (localStorageBuildingRaw.Money > 0) {
                            minedResources.Money -= localStorageBuildingRaw.Money;
                        }

                        if (localStorageBuildingRaw.Uranium > 0) {
                            minedResources.Uranium -= localStorageBuildingRaw.Uranium;
                        }

                        if (localStorageBuildingRaw.Titanite > 0) {
                            minedResources.Titanite -= localStorageBuildingRaw.Titanite;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when money is not positive, double.MaxValue when money is positive but the
        /// money rate is not negative, and otherwise the hours left, e.g. 100 money at -25 per hour
        /// gives 4.
        /// </summary>
        protected static double CalculateZeroHour(U.ResourceWrapper resources, SectorResources sectorResources) {
            double hourToZero = 0;
            if (resources.Raw.Money > 0) {
                hourToZero = sectorResources.RealPerHour.Money < 0 ? resources.Raw.Money / -sectorResources.RealPerHour.Money : double.MaxValue;
            }

            return hourToZero;
        }

        /// <summary>
        /// Adds each building's diverted mining for the given hours to its LocalStorage, creating
        /// it if absent, and counts the same amount as mined. The storage is not capped here;
        /// ApplyThreshold clamps it and takes the excess back out of the tally.
        /// </summary>
        protected static void UpdateLocalStorages(SectorResources sectorResources, double hours, Resources minedResources) {
            if (!AppModel.Settings.Features.LocalStorage.Enabled) {
                return;
            }
            foreach (LocalStorageBuilding building in sectorResources.LocalStorageBuildings) {
                if (building.Limit == null) {
                    continue;
                }

                Resources minedResourcesForThisBuilding = Resources.Scale(building.MiningPerHour, hours);
                var info = building.Building.BuildingInfo;
                if (info.LocalStorage == null) {
                    info.LocalStorage = new Resources();
                }

                info.LocalStorage.Add(minedResourcesForThisBuilding);

                minedResources.Add(minedResourcesForThisBuilding);
            }
        }
    }
}
