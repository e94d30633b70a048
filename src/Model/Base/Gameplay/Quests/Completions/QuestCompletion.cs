/*
 * Serialised data for one quest condition: a state id plus one field for each kind of condition.
 * The TryComplete helpers for building, technology and troops read only their own field and treat
 * a null field as no match. Short JSON keys are the wire names.
 */
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletion
    {
        [JsonAttribute("s")]
        public QuestCompletionStateId StateId;

        [JsonAttribute("c")]
        public QuestCompletionByClient ByClient;

        [JsonAttribute("b")]
        public QuestCompletionByBuilding ByBuilding;

        [JsonAttribute("t")]
        public QuestCompletionByTechnology ByTechnology;

        [JsonAttribute("d")]
        public QuestCompletionByDrawingOrTechnology ByDrawingOrTechnology;

        [JsonAttribute("p")]
        public QuestCompletionByTroops ByTroops;

        [JsonAttribute("e")]
        public QuestCompletionByServer ByServer;

        [JsonAttribute("f")]
        public QuestCompletionByBattle ByBattle;

        [JsonAttribute("o")]
        public QuestCompletionRaidLocation RaidLocation;

        [JsonAttribute("x")]
        public QuestCompletionByStats ByStats;

        [JsonAttribute("u")]
        public QuestCompletionTournament Tournament;

        [JsonAttribute("l")]
        public QuestCompletionDaily Daily;

        [JsonAttribute("h")]
        public QuestCompletionByBlackMarketItem ByBlackMarketItem;

        [JsonAttribute("i")]
        public QuestCompletionByFirstDeposit ByFirstDeposit;
    }
}
