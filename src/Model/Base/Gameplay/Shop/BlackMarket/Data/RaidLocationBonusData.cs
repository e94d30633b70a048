/*
 * One entry of an item's RaidLocationsBonusData list: a bonus kind id and an integer count.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class RaidLocationBonusData
    {
        [JsonAttribute("k")]
        public RaidLocationBonusKindId KindId;

        [JsonAttribute("c")]
        public int Count;
    }
}
