/*
 * JSON payload holding one integer, ConstructionPoints, read from key "a".
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class ConstructionPointsData
    {
        [JsonAttribute("a")]
        public int ConstructionPoints;
    }
}
