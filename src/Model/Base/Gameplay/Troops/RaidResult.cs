/*
 * Holds the outcome of a raid as a plain serialized record: remaining location strength, location
 * kind, resources found and taken, troops, quest and league data, and optional story and step ids.
 * Each field maps to a one-letter JSON key, so changing a key changes the serialized form.
 */
using Json;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Raids.Data;

namespace Assets.Model.Base.Gameplay.Troops
{
    public class RaidResult
    {
        [JsonAttribute("s")]
        public int LocationStrengthLeft;

        [JsonAttribute("k")]
        public RaidLocationKindId Kind;

        [JsonAttribute("e")]
        public Resources ResourcesFound;

        [JsonAttribute("r")]
        public Resources ResourcesTaken;

        [JsonAttribute("f")]
        public Troops Troops;

        [JsonAttribute("q")]
        public int QuestPrototypeId;

        [JsonAttribute("l")]
        public int UserLeague;

        [JsonAttribute("g")]
        public long QuestBonus;

        /// <summary>
        /// Null means no skill points value was set, which is distinct from zero.
        /// </summary>
        [JsonAttribute("p")]
        public int? SkillPoints;

        [JsonAttribute("a")]
        public double AStrength;

        [JsonAttribute("y")]
        public double AStrengthTotal;

        [JsonAttribute("x")]
        public int? StoryId;

        [JsonAttribute("t")]
        public int? StepId;
    }
}
