/*
 * Per-user loyalty-program state: a prize flag per day and the current day. Update takes both
 * fields from another instance; CalcHash folds them into one value.
 */
using Assets.Model.Base.Gameplay.Quests;
using Json;

namespace Assets.Model.Base.Gameplay.LoyalityProgram.Data
{
    public class UserLoyalityProgramData : IUpdatable<UserLoyalityProgramData>
    {
        [JsonAttribute("p")]
        public bool[] DaysWithPrize;
       
        [JsonAttribute("d")]
        public int CurrentLoyalityProgramDay;

        public void Update(UserEditContext user, UserLoyalityProgramData other)
        {
            DaysWithPrize = other.DaysWithPrize;
            CurrentLoyalityProgramDay = other.CurrentLoyalityProgramDay;
        }

        public int CalcHash()
        {
            var result = CurrentLoyalityProgramDay;
            // With CurrentLoyalityProgramDay 2 and no flags array this gives 2*397 ^ 0 = 794.
            result = result*397 ^ (DaysWithPrize == null ? 0 : UpdatableUtils.CalcHash<bool>(DaysWithPrize, b => b.GetHashCode()));
            return result;
        }
    }
}
