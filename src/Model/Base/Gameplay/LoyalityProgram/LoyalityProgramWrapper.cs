/*
 * Reads and changes a user's loyalty-program state through the user's game data. The read-only
 * base answers queries with fallback values when the data is absent (false, or -1 for the day
 * count and current day), and Enabled also requires the feature setting. The derived class adds
 * SetDayPrize to change one day's flag.
 */
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.LoyalityProgram
{
    public abstract class LoyalityProgramWrapperReadOnly
    {
        // ReSharper disable once MemberCanBeProtected.Global
        protected LoyalityProgramWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserGameData GameData;

        public bool Enabled { get { return AppModel.Settings.Features.LoyaltyProgramEnabled && HasData; } }
        public bool HasData { get { return GameData.LoyalityProgramData != null; } }
        /// <summary>
        /// Days are 1-based: with 7 flags, day 7 reads index 6, while day 8 or day 0 returns false.
        /// </summary>
        public bool DayWithPrize(int day) { return HasData && day >= 1 && day <= GameData.LoyalityProgramData.DaysWithPrize.Length && GameData.LoyalityProgramData.DaysWithPrize[day-1]; }
        public int LoyalityDaysCount { get { return !HasData ? -1 : GameData.LoyalityProgramData.DaysWithPrize.Length; } }
        public int CurrentDay { get { return !HasData ? -1 : GameData.LoyalityProgramData.CurrentLoyalityProgramDay; } }
    }

    public class LoyalityProgramWrapper : LoyalityProgramWrapperReadOnly
    {
        public LoyalityProgramWrapper(User user) : base(user)
        {
        }

        public void SetDayPrize(int day, bool value)
        {
            // The prize command only calls this for days that its Validate accepted through
            // DayWithPrize.
            GameData.LoyalityProgramData.DaysWithPrize[day-1] = value;
        }

    }
}
