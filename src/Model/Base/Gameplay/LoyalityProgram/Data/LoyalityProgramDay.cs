/*
 * Static definition of one loyalty-program day: its day number, its prize and a special-day flag.
 */
using Json;

namespace Assets.Model.Base.Gameplay.LoyalityProgram.Data
{
    public class LoyalityProgramDay
    {
        [JsonAttribute("d")]
        public int Day;
        
        [JsonAttribute("p")]
        public UserPrize Prize;

        [JsonAttribute("s")]
        public bool IsSpecialDay;

    }
}
