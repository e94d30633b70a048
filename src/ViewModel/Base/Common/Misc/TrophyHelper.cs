/*
 * Turns trophy and reward data into display values. Durations and point amounts become indexes
 * into fixed tables, a reward type with an id and a count becomes a label, and pack and item ids
 * become localized text or icon indexes. Lookups go through StaticData, BlackMarketItemHelper and
 * Localizer. The only state is two read-only tables.
 */
using System;
using System.Globalization;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Common.Misc {
    public static class TrophyHelper {
        /// <summary>
        /// Entries are minutes, and GetVipActivatorType converts each one to seconds before
        /// comparing. The position of an entry is the type it returns.
        /// </summary>
        readonly static int[] vipActivatorDuration = {30, 60, 1440, 2880, 10080, 43200};

        readonly static int[] vipPoints = {1, 5, 20, 40, 75, 100, 150, 600};

        /// <summary>
        /// duration is in seconds and must match exactly. For example, 3600 matches the 60-minute
        /// entry and returns 1. With no match the method returns 0, which is the same result as the
        /// 30-minute entry.
        /// </summary>
        public static int GetVipActivatorType(int duration) {
            for (int i = 0; i < vipActivatorDuration.Length; i++) {
                var timeSpan = new TimeSpan(0, vipActivatorDuration[i], 0);
                var durationInSec = (int)timeSpan.TotalSeconds;
                if (duration == durationInSec) {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Needs an exact match: 40 returns 3. An unmatched value returns 0, the same as for 1. The
        /// loop has no break, so the last matching index would win, but the table's values are
        /// distinct.
        /// </summary>
        public static int GetVipPointsType(int points) {
            var index = 0;
            for (int i = 0; i < vipPoints.Length; i++) {
                if (points == vipPoints[i]) {
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// A Troops type with a null id, and any type not listed, falls through to an empty string.
        /// TimeBoost with a null id returns null, while ResourceBoost looks up id 0 when id is
        /// null.
        /// </summary>
        public static string SetName(Types type, int? id, double count) {
            switch (type) {
                case Types.Troops:
                    if (id != null) {
                        var name = StaticData.GetObjectType(id.Value).Name;
                        // string.Format uses the current culture for count, unlike the invariant
                        // culture used for the numeric types below.
                        return string.Format("{0}: {1}", name, count);
                    }
                    break;
                case Types.Resources:
                case Types.Experience:
                case Types.SkillPoints:
                case Types.VipPointsItem:
                case Types.VipPoints:
                    return count.ToString(CultureInfo.InvariantCulture);
                case Types.TimeBoost:
                    if (id == null) return null;
                    var bmConstructionItem = StaticData.Current.BlackMarketData.GetType((int)id);
                    return BlackMarketItemHelper.GetConstructionTimeAcceleration(bmConstructionItem);
                case Types.ResourceBoost:
                    var bmResourceItem = StaticData.Current.BlackMarketData.GetType(id.GetValueOrDefault());
                    return BlackMarketItemHelper.GetResourceBoostTitle(bmResourceItem);
            }

            return string.Empty;
        }

        public static int GetTroopKingId(int id) {
            var troopType = StaticData.GetObjectType(id);
            // Returns 0 when the type or its TroopsInfo is missing, and otherwise the kind enum's
            // integer value.
            return troopType == null || troopType.TroopsInfo == null ? 0 : (int)troopType.TroopsInfo.KindId;
        }

        public static string GetUpgradePackDescription(BlackMarketPackType type) {
            switch (type) {
                case BlackMarketPackType.UpgradeBuilding:
                    return Localizer.Instance.Localize("controls-trophyItem-ugradeBuildingInfo");
                case BlackMarketPackType.UpgradeTechnology1:
                    return Localizer.Instance.Localize("controls-trophyItem-upgradeTechnology1Info");
                case BlackMarketPackType.UpgradeTechnology2:
                    return Localizer.Instance.Localize("controls-trophyItem-upgradeTechnology2Info");
                // Pack types other than the three upgrades get an empty description.
                default:

                    return string.Empty;
            }
        }

        public static int GetAutoMoveTroopsBunkerIconId(BlackMarketItemId bmId) {
            switch (bmId) {
                case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4H:
                    return 0;
                case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4HBlack:
                    return 1;
                case BlackMarketItemId.EffectUserAutoMoveTroopsBunker8H:
                    return 2;
                // Unknown ids fall back to 0, the same icon index as the 4H item.
                default:
                    return 0;
            }

        }
    }
}
