/*
 * Serialised condition on black market items, with no logic.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionByBlackMarketItem
    {
        [JsonAttribute("i")]
        public List<int> ItemsApproved;

        [JsonAttribute("a")]
        public BlackMarketItemAction Action;
    }
}
