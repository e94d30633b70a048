/*
 * Formats troop counts as display strings and maps troop type ids to a category, with two small
 * helpers for support groups and the strategy bonus. The count formatters branch on which of
 * TotalCount and LooseCount are null, and pass known numbers through FormatHelper.FormatNumber.
 * Unknown values show as question marks.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsItemHelper
    {
        public enum TroopType
        {
            Empty,
            Regular,
            /// <summary>
            /// Стратегические юниты
            /// </summary>
            Strategy,
            SupportGroup
        }

        /// <summary>
        /// Shows losses over total. Both unknown gives "???", and unknown losses give the bare
        /// total. Otherwise it gives "loose/total", with "??" for an unknown total. For example,
        /// LooseCount 5 and TotalCount 200 give FormatNumber(5) + "/" + FormatNumber(200).
        /// </summary>
        public static string GetCountString(TroopsCount count)
        {
            if (count.TotalCount == null && count.LooseCount == null)
            {
                return "???";
            }
            if (count.TotalCount != null && count.LooseCount == null)
            {
                return count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
            }

            var countString = string.Format("{0}/{1}",
                                            FormatHelper.FormatNumber(count.LooseCount.Value, 1000),
                                            count.TotalCount == null
                                                ? "??"
                                                : FormatHelper.FormatNumber(count.TotalCount.Value, 1000));
            return countString;
        }

        /// <summary>
        /// The checks run in a fixed order: strategy first, then mutant, then red. A type that
        /// matches more than one check gets the first match, and a type that matches none is
        /// Regular.
        /// </summary>
        public static TroopCategory GetTroopType(long typeId)
        {
            var type = (TroopsTypeId)typeId;
            if (type.IsStrategyUnit())
                return TroopCategory.Strategy;

            if (type.IsMutant())
                return TroopCategory.Mutant;

            if (type.IsRed())
                return TroopCategory.Red;

            return TroopCategory.Regular;
        }

        /// <summary>
        /// 100/200
        /// </summary>
        public static string GetAliveCountString(TroopsCount count)
        {
            // The alive count is total minus losses. For example, TotalCount 200 and LooseCount 50
            // format as 150 over 200. An unknown total with known losses gives "??/??", and known
            // total with unknown losses gives the bare total.
            if (count.TotalCount == null && count.LooseCount == null)
            {
                return "???";
            }
            if (count.TotalCount == null)
            {
                return "??/??";
            }
            if (count.LooseCount == null)
            {
                return count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
            }

            var countString = string.Format("{0}/{1}",
                                            FormatHelper.FormatNumber(count.TotalCount.Value - count.LooseCount.Value, 1000),
                                            FormatHelper.FormatNumber(count.TotalCount.Value, 1000));
            return countString;
        }

        public static long GetSupportGroupCount(Dictionary<int, long> realSupportGroup)
        {
            // Sums every count in the group, casting the running total to int at each step before
            // it is returned as long.
            return realSupportGroup.Aggregate(0, (current, troop) => (int) (current + troop.Value));
        }

        public static double GetStrategyBonus(UserReadContext user, Dictionary<int, long> realSupportGroup, SceneObjectType sot, double maxBonus)
        {
            // A max bonus within double.Epsilon of zero returns 0 without asking user.Troops for
            // the current bonus.
            return Math.Abs(maxBonus) < double.Epsilon ? 0 : user.Troops.GetStrategyCurrentBonus(sot, realSupportGroup);
        }
   } 
}
