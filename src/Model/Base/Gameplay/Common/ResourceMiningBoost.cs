/*
 * A mining boost read from JSON, with a type, a percentage, an end time and an optional
 * black-market item id.
 */
using Json;
using System;

namespace Assets.Model.Base.Gameplay.Common
{

    public class ResourceMiningBoost
    {
        [JsonAttribute("t")]
        public BoostTypeId TypeId;

        [JsonAttribute("p")]
        public int BoostPercentage;

        [JsonAttribute("d")]
        public DateTime Until;

        [JsonAttribute("bi")]
        public int? BlackMarketItemId;

        public ResourceMiningBoost()
        { }

        /// <summary>
        /// Measured against AppModel.ServerTime rather than the local clock; the result is negative
        /// once Until has passed.
        /// </summary>
        public TimeSpan LeftTime
        {
            get { return Until - AppModel.ServerTime.UtcNow; }
        }

        /// <summary>
        /// Copies all four fields, so changing Until on the copy leaves the original unchanged.
        /// </summary>
        public ResourceMiningBoost Clone()
        {
            return new ResourceMiningBoost
            {
                BlackMarketItemId = BlackMarketItemId,
                TypeId = TypeId,
                Until = Until,
                BoostPercentage = BoostPercentage
            };
        }
    }
}
