/*
 * Special offer settings read from JSON: per-type limits as long values keyed by int type id, the
 * purchase period, offer counts, the price to change offers and the minimum user level.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticSpecialOfferData
    {
        [JsonAttribute("l")]
        public Dictionary<int, long> ObjectLimitByTypeId;

        [JsonAttribute("d")]
        public int SpecialOfferBuyPeriodDays;

        [JsonAttribute("n")]
        public int SpecialOffersNumber;

        [JsonAttribute("m")]
        public int MaxBoughtOffers;

        [JsonAttribute("p")]
        public Resources OffersChangePrice;

        [JsonAttribute("u")]
        public int MinimumUserLevel;
    }
}
