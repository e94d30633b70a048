/*
 * A user's progress on one achievement type, serialized with one-letter JSON keys. Update copies
 * every field except TypeId from a newer copy, and CalcHash folds those fields plus TypeId into
 * one int.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Achievements
{
    public class Achievement : IUpdatable<Achievement>
    {
        [JsonAttribute("i")]
        public AchievementTypeId TypeId;
        [JsonAttribute("l")]
        public int Level;
        [JsonAttribute("r")]
        public bool IsRead;
        [JsonAttribute("a")]
        public bool IsPrizeAvailable;
        [JsonAttribute("p")]
        public double GoldMoneyPrize;
        [JsonAttribute("t")]
        public Troops.Troops Troops;
        [JsonAttribute("e")]
        public int SkillPoints;
        [JsonAttribute("s")]
        public Resources Resources;

        public void Update(UserEditContext user, Achievement other)
        {
            Level = other.Level;
            IsRead = other.IsRead;
            IsPrizeAvailable = other.IsPrizeAvailable;
            GoldMoneyPrize = other.GoldMoneyPrize;
            SkillPoints = other.SkillPoints;
            Resources = other.Resources;
            Troops = other.Troops;
        }

        public int CalcHash()
        {
            int hash = (int) TypeId;
            // Each step multiplies by 397 and then XORs, since * binds tighter than ^: TypeId 2
            // and Level 3 give 2*397=794, and 794^3=793.
            hash = hash * 397 ^ Level;
            hash = hash * 397 ^ SkillPoints;
            hash = hash * 397 ^ IsRead.GetHashCode();
            hash = hash * 397 ^ IsPrizeAvailable.GetHashCode();
            hash = hash * 397 ^ GoldMoneyPrize.GetHashCode();
            hash = hash*397 ^ (Resources == null ? 0 : Resources.GetHashCode());
            hash = hash*397 ^ (Troops == null ? 0 : Troops.GetHashCode());
            return hash;
        }
    }
}
