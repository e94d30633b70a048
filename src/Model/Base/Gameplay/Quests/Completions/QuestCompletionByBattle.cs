/*
 * Serialised battle condition that pairs progress counters with optional targets and filters; it
 * has no logic.
 */
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByBattle
    {
        [JsonAttribute("a")]
        public bool Attack;

        [JsonAttribute("o")]
        public TroopsOrderId? OrderId;

        [JsonAttribute("s")]
        public bool SuccessfulOnly;

        [JsonAttribute("n")]
        public int? MinDemandedUserLevel;

        [JsonAttribute("c")]
        public int RobberyCount;

        [JsonAttribute("i")]
        public int? InitialRobberyCount;

        [JsonAttribute("p")]
        public double GotResources;

        [JsonAttribute("r")]
        public double? TargetResources;

        [JsonAttribute("l")]
        public long LeftPowerPoints;

        [JsonAttribute("t")]
        public long? TargetPowerPoints;
    }
}
