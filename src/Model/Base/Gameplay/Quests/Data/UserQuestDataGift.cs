/*
 * Plain JSON holder for two int id lists, keys p and g; both start null until deserialized or
 * assigned.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
    #region UserQuestDataGift

    public class UserQuestDataGift
    {
        [JsonAttribute("p")]
        public List<int> ProcessedPrototypeIds;
        
        [JsonAttribute("g")]
        public List<int> ProcessedGiftIds;
    }

    #endregion
}
