/*
 * Final normalization step for Light mode, which replaces event-by-event processing with one
 * linear projection. The per-hour sector income, plus the troops figures, is scaled by the elapsed
 * hours and added to the account. Thresholds are then applied and the rates are cached.
 */
using System;
using Assets.Model.Base.Gameplay.Common;

namespace Assets.Model.Base.Gameplay.Normalization {
    public class NEventLight : NEventBase {
        public NEventLight(DateTime time) : base(time) {
        }

        protected override void NormalizeResources(UserEditContext user, DateTime fromTime, DateTime toTime) {
            var sectorResources = CalculateSectorResources(user, toTime, AppModel.Settings.Features.LocalStorage.Enabled);
            var troopsResources = CalculateTroopsResources(user);
            sectorResources.RealPerHour.Add(troopsResources);

            // Elapsed time is in fractional hours: 30 minutes gives 0.5, so the account receives
            // half of RealPerHour. With zero or negative hours nothing is added, but the threshold
            // and the cache still run.
            var hours = (toTime - fromTime).TotalHours;
            var minedResources = new Resources();

            if (hours > 0) {
                UpdateLocalStorages(sectorResources, hours, minedResources);
                var sum = Resources.Scale(sectorResources.RealPerHour, hours);
                user.Resources.Add(sum);
                // Negative money is clamped after it has already been added to the account, so
                // only the value passed to minedResources is affected.
                if (sum.Money < 0) {
                    sum.Money = 0;
                }
                minedResources.Add(sum);
            }

            ApplyThreshold(user.Resources, sectorResources, minedResources);

            user.Resources.Cache(sectorResources, troopsResources);
        }
    }
}
