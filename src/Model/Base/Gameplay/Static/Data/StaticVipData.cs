/*
 * VIP level settings read from JSON, with a lookup by level number.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticVipData
    {
        [JsonAttribute("l")] public List<VipLevelInfo> VipLevels;

        public VipLevelInfo GetVipLevelInfo(int level)
        {
            // Returns the first entry whose Level matches in list order, or null when none does.
            return VipLevels.FirstOrDefault(v => v.Level == level);
        }
    }

    /// <summary>
    /// The JSON keys are single letters or letter pairs, and each key must stay unique within this
    /// class.
    /// </summary>
    public class VipLevelInfo
    {
        [JsonAttribute("l")] public int Level;
        [JsonAttribute("p")] public int PointsToGet;
        [JsonAttribute("pl")] public int PointsForDayMin;
        [JsonAttribute("pg")] public int PointsForDayMax;
        /// <summary>
        /// The production accelerations and combat bonuses are doubles. The count bonuses are ints,
        /// and the auto-completion switches are bools.
        /// </summary>
        [JsonAttribute("u")] public double UraniumProductionAcceleration;
        [JsonAttribute("t")] public double TitaniteProductionAcceleration;
        [JsonAttribute("m")] public double CreditsProductionAcceleration;
        [JsonAttribute("s")] public double SpeedBonus;
        [JsonAttribute("r")] public double RaidSpeedBonus;
        [JsonAttribute("c")] public double CapacityBonus;
        [JsonAttribute("a")] public double AttackBonus;
        [JsonAttribute("d")] public double DefenseBonus;
        [JsonAttribute("o")] public int CaravanCapacityBonus;
        [JsonAttribute("i")] public bool DailyQuestAutoCompletionEnabled;
        [JsonAttribute("e")] public bool AllianceQuestAutoCompletionEnabled;
        [JsonAttribute("y")] public int DailyQuestCountBonus;
        [JsonAttribute("z")] public int AllianceQuestCountBonus;
        [JsonAttribute("w")] public int VipQuestCountBonus;
        [JsonAttribute("b")] public int RobberyCountBonus;
    }
}
