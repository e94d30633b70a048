/*
 * JSON payload holding one DailyQuestKind under key "k"; its presence can make the item
 * ResetDailyItems.
 */
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class ResetDailyData
    {
        [JsonAttribute("k")]
        public DailyQuestKind DailyQuestKind;
    }
}
