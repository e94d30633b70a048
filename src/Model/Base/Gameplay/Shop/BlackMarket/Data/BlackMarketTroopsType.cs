/*
 * JSON offer for a troop type: the type id, a minimum and a maximum count as longs, a Resources
 * price, and a SaleToDateTime that may be null.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketTroopsType
    {
        [JsonAttribute("t")]
        public TroopsTypeId TroopsTypeId;

        [JsonAttribute("m")]
        public long MinCount;

        [JsonAttribute("c")]
        public long MaxCount;

        [JsonAttribute("p")]
        public Resources Price;

        [JsonAttribute("s")]
        public DateTime? SaleToDateTime;
    }
}
