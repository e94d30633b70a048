/*
 * JSON payload pairing a UserPrize with an integer crystal price, under keys "p" and "c".
 */
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class BluelightBonusData
    {
        [JsonAttribute("p")]
        public UserPrize Prize;

        [JsonAttribute("c")]
        public int PriceCrystals;
    }
}
