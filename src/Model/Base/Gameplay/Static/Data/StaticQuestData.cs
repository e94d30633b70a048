/*
 * Quest settings read from JSON: stats-based quest types with per-level thresholds, color data for
 * aggressive packs and optional tutorial quest bounds.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticQuestData
    {
        [JsonAttribute("s")] public List<StatsQuestType> StatsQuestTypes;
        [JsonAttribute("c")] public List<ColorData> AggressivePacksColors;
        /// <summary>
        /// These counts and bounds are nullable, so a missing key stays null instead of becoming
        /// zero.
        /// </summary>
        [JsonAttribute("tqc")] public int? TutotialQuestsCount;
        [JsonAttribute("tqi")] public int? TutotialQuestMinPrototypeId;
        [JsonAttribute("tqa")] public int? TutotialQuestMaxPrototypeId;
        /// <summary>
        /// Prototype of the scripted quest that hands out the starter resources; null when the
        /// data has none.
        /// </summary>
        [JsonAttribute("sr")] public int? StarterResourcePrototypeId;
    }

    public class StatsQuestType
    {
        [JsonAttribute("s")] public StatsTypeId StatsId;
        [JsonAttribute("l")] public List<StatsQuestLevel> Levels;
    }

    public class StatsQuestLevel
    {
        [JsonAttribute("gc")] public string GameCenterId;
        [JsonAttribute("gp")] public string GooglePlayId;
        [JsonAttribute("p")] public int PrototypeId;
        /// <summary>
        /// Stored as a double, so a level threshold can be fractional.
        /// </summary>
        [JsonAttribute("r")] public double RequiredValue;
    }

    public class HSV
    {
        /// <summary>
        /// Every component is nullable, so each can be absent on its own.
        /// </summary>
        [JsonAttribute("h")] public int? H;
        [JsonAttribute("s")] public float? S;
        [JsonAttribute("v")] public float? V;
    }

    public class ColorData
    {
        [JsonAttribute("argb")] public int? Argb;
        [JsonAttribute("rgb")] public string Rgb;
        /// <summary>
        /// Starts as an empty list, so a ColorData built through the constructor never has a null
        /// Hsv.
        /// </summary>
        [JsonAttribute("hsv")] public List<HSV> Hsv = new List<HSV>();

        public ColorData(int argb)
        {
            Argb = argb;
        }
    }
}
