/*
 * Holds the loyality program days and the highest day number read from JSON, with no logic of its
 * own.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticLoyalityProgramData
    {
        [JsonAttribute("p")] public List<LoyalityProgramDay> LoyalityProgramDays;
        [JsonAttribute("d")] public int MaxLoyalityProgramDay;
    }
}
