/*
 * Maps black market boost items to acceleration icon indexes, and checks whether a user's items
 * include any timed boost. Both read item definitions from the static black market data. The item
 * overload passes on to the duration overload unless the boost speeds up troops.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class BoostsHelper
    {
        /// <summary>
        /// Throws when BoostData is missing. A positive SpeedUpCoeficient takes the troop-sending
        /// icon; otherwise TimeSeconds becomes a TimeSpan that is matched against the duration
        /// table.
        /// </summary>
        public static int GetAccelerationBoostIconId(BlackMarketItem item)
        {
            if (item.BoostData == null)
                throw new Exception("BlackMarkeItem BoostData is null");

            if (item.BoostData.SpeedUpCoeficient > 0)
            {
                return BlackMarketItemHelper.GetSendingTroopsBoostValues(item).IconId;
            }

            var duration = TimeSpan.FromSeconds(item.BoostData.TimeSeconds);
            return GetAccelerationBoostIconId(duration);
        }

        /// <summary>
        /// Returns true at the first owned item whose static definition has a positive TimeSeconds.
        /// Types with no definition or no boost data are skipped, and an empty sequence gives
        /// false.
        /// </summary>
        public static bool HasTimeBoostItems(IEnumerable<UserBlackMarketItem> items)
        {
            foreach (var item in items)
            {
                var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
                if (blackMarketItem != null &&
                    blackMarketItem.BoostData != null &&
                    blackMarketItem.BoostData.TimeSeconds > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests the Minutes, Hours and Days components, not totals, in this order. For example, 30
        /// minutes gives 5, one hour (Minutes 0, Hours 1) gives 6, and one day (Hours 0, Days 1)
        /// gives 10. Any other value throws.
        /// </summary>
        public static int GetAccelerationBoostIconId(TimeSpan duration)
        {
            if (duration.Minutes == 1)
                return 0;
            if (duration.Minutes == 3)
                return 1;
            if (duration.Minutes == 5)
                return 2;
            if (duration.Minutes == 10)
                return 3;
            if (duration.Minutes == 15)
                return 4;
            if (duration.Minutes == 30)
                return 5;
            if (duration.Hours == 1)
                return 6;
            if (duration.Hours == 4)
                return 7;
            if (duration.Hours == 8)
                return 8;
            if (duration.Hours == 12)
                return 9;
            if (duration.Days == 1)
                return 10;

            throw new Exception("BoostItem unknown construction acceleration boost");
        }
    }
}
