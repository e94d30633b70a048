/*
 * JSON payload holding one integer, AdditionalRobbery, read from key "a".
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class AdditionalRobberyData
    {
        [JsonAttribute("a")]
        public int AdditionalRobbery;
    }
}
