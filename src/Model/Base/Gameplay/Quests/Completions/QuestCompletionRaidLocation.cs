/*
 * Serialised raid location condition with optional story, step, level and kind filters and a
 * counter of locations left.
 */
using Assets.Model.Base.Gameplay.Raids.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionRaidLocation
    {
        public const int AnyLevel = -1;

        [JsonAttribute("y")]
        public int? StoryId;

        [JsonAttribute("p")]
        public int? StepId;

        [JsonAttribute("l")]
        public int MaxDemandedWonLocationLevel;

        [JsonAttribute("n")]
        public int? LocationLevel;

        [JsonAttribute("o")]
        public RaidLocationKindId? LocationKindId;

        [JsonAttribute("c")]
        public int? InitialLocationsCount;

        [JsonAttribute("s")]
        public int LocationsLeft;
    }
}
