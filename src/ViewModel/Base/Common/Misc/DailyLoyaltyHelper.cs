/*
 * Reads a user's daily loyalty progress against the static program days. It answers whether a day
 * is still ahead, whether its prize is still pending, and which prize belongs to the current day.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class DailyLoyaltyHelper
    {
        public static bool GetLoyaltyState(UserReadContext user, LoyalityProgramDay day)
        {
            // True for days that come after the user's current day.
            return day.Day > user.LoyalityProgram.CurrentDay;
        }

        /// <summary>
        /// Returns null on a new day. Otherwise it is true when the given day's prize is still to
        /// be claimed.
        /// </summary>
        public static bool? GetLoyaltyPrizeState(UserReadContext user, LoyalityProgramDay day, bool isNewDay)
        {
            if (isNewDay)
                return null;

            return user.LoyalityProgram.DayWithPrize(day.Day);
        }

        public static UserPrize GetCurrentLoyaltyProgramPrize(UserReadContext user)
        {
            if (StaticData.Current.LoyaltyProgramData.LoyalityProgramDays == null)
                return null;
            // The day list is indexed from 0, so CurrentDay is shifted down by one and day 1 reads
            // entry 0. A missing list or a null entry gives no prize.
            var day = user.LoyalityProgram.CurrentDay - 1;
            var item = StaticData.Current.LoyaltyProgramData.LoyalityProgramDays[day];
            return item != null ? item.Prize : null;
        }
    }
}
