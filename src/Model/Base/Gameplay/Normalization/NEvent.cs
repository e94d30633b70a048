/*
 * Moves a user's resources forward to the event time in slices bounded by when money would hit
 * zero. Each slice adds the sector's hourly rate, troop upkeep included, times its length; once
 * money is gone and starvation is off, troops are disbanded in die-priority order for
 * compensation, raising the rate for the next slice. Afterwards totals are clipped to limits,
 * mined amounts go to stats and the rates are cached for the client.
 */
namespace Assets.Model.Base.Gameplay.Normalization {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Common;
    using Common.SceneObjects;
    using Common.SceneObjectTypes;
    using Common.SceneObjectTypes.Info;
    using Static;
    using Troops;
    using Users;

    public class NEvent : NEventBase {
        public NEvent(DateTime time) : base(time) {
        }

        protected override void NormalizeResources(UserEditContext user, DateTime fromTime, DateTime toTime) {
            // The list of local storage buildings exists only with this flag on, matching the
            // checks in UpdateLocalStorages and ApplyThreshold.
            var sectorResources = CalculateSectorResources(user, toTime, AppModel.Settings.Features.LocalStorage.Enabled);
            var troopsResources = CalculateTroopsResources(user);
            sectorResources.RealPerHour.Add(troopsResources);
            sectorResources.RealPerHourWithoutStorage.Add(troopsResources);

            var troops = user.Troops.Get();
            var hoursLeft = (toTime - fromTime).TotalHours;
            List<SceneObjectType> sorted = null;

            var minedResources = new Resources();
            while (hoursLeft > 0) {
                double zeroTime = CalculateZeroHour(user.Resources, sectorResources);

                // hoursLeft is positive here, so starvation skips disbanding and spends the whole
                // span in one slice, letting money go negative.
                if (AppModel.Settings.Features.AllowTroopsStarvation) {
                    zeroTime = hoursLeft;
                }

                if (zeroTime <= 0) {
                    if (sorted == null) {
                        sorted = GetTroopsTypes(user);
                    }

                    if (sorted.Count == 0) {
                        // No troops left to disband: the rest of the span runs in one slice.
                        zeroTime = double.MaxValue;
                    } else {
                        var sot = sorted[0];
                        var troopsInfo = sot.TroopsInfo.GetLevelInfo(1);
                        var compensation = CalculateTroopsCompensation(sot);

                        // Troops needed to cover the debt: money -30 and compensation 20 gives
                        // ceil(1.5) = 2; zero compensation takes every troop of that type.
                        var required = (int)compensation.Money == 0 ? long.MaxValue : (long)Math.Ceiling(-user.Resources.Raw.Money / compensation.Money);
                        if (required == 0) {
                            required = 1;
                        }

                        if (required > troops.CountByType[sot.Id]) {
                            required = troops.CountByType[sot.Id];
                        }

                        troops.CountByType[sot.Id] -= required;
                        // A type leaves sorted only when exhausted, so later passes keep drawing
                        // from it first.
                        if (troops.CountByType[sot.Id] == 0) {
                            troops.CountByType.Remove(sot.Id);
                            sorted.RemoveAt(0);
                        }

                        user.Troops.OnTroopsChanged.Enqueue(troops);

                        compensation.Scale(required);
                        user.Resources.Add(compensation);

                        sectorResources.RealPerHour.Money -= required * troopsInfo.Resources.Money;
                        sectorResources.RealPerHourWithoutStorage.Money -= required * troopsInfo.Resources.Money;
                    }
                }

                var resourceChangeTime = zeroTime < hoursLeft ? zeroTime : hoursLeft;

                if (resourceChangeTime > 0) {
                    UpdateLocalStorages(sectorResources, resourceChangeTime, minedResources);
                    Resources resourcesToAdd = Resources.Scale(sectorResources.RealPerHour, resourceChangeTime);

                    user.Resources.Add(resourcesToAdd);
                    // remove negative values, to prevent unbalance
                    if (resourcesToAdd.Money < 0) {
                        resourcesToAdd.Money = 0;
                    }

                    minedResources.Add(resourcesToAdd);

                    // Subtracting zeroTime ends the loop once it exceeds the span. Example: money
                    // 100, rate -50/h, 5 hours: a 2-hour slice leaves 3, then money is 0 and
                    // troops are disbanded.
                    hoursLeft -= zeroTime;
                }
            }

            ApplyThreshold(user.Resources, sectorResources, minedResources);
            user.Stats.MinedResources(minedResources);

            // Cache calculated resources for client
            user.Resources.Cache(sectorResources, troopsResources);
        }

        /// <summary>
        /// Owned troop types except CyborgUnit1, lowest DiePriority value first, since
        /// NormalizeResources disbands from index 0.
        /// </summary>
        private static List<SceneObjectType> GetTroopsTypes(UserReadContext user) {
            return user.Troops.Get().CountByType.Keys
                                  .Where(sotId => sotId != (int)TroopsTypeId.CyborgUnit1)
                                  .Select(StaticData.GetObjectType)
                                  .OrderBy(sot => sot.TroopsInfo.DiePriority)
                                  .ToList();
        }

        /// <summary>
        /// Half the saleable price without GoldMoney; a positive biochips price is replaced by that
        /// value in the money, uranium and titanite slots, matching GetConsumptionParts' argument
        /// order, so price 40 yields 20 money.
        /// </summary>
        private static Resources CalculateTroopsCompensation(SceneObjectType sot) {
            var troopsInfo = StaticData.GetTroopsSaleableLevelInfo(sot);
            Resources compensationCost = troopsInfo.Price.Biochips > 0 ? new Resources(0, troopsInfo.Price.Biochips, troopsInfo.Price.Biochips, troopsInfo.Price.Biochips, 0, 0, 0) : troopsInfo.Price;
            var compensation = Resources.Scale(compensationCost, 0.5);

            // cleanup non-money resource, keeping correctly set money
            compensation.GoldMoney = 0;
            if ((int)compensation.Money == 0) {
                // try to set current resources cost, may be 0 but it's better than nothing
                compensation.Money = -sot.TroopsInfo.GetLevelInfo(1).Resources.Money;
            }
            return compensation;
        }
    }
}
