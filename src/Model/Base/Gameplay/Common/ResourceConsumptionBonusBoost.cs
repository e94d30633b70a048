/*
 * A timed consumption bonus boost as read from JSON: its type, its percentage and the time it runs
 * until. Clone copies all three fields into a new instance.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Common
{
    public class ResourceConsumptionBonusBoost
    {
        [JsonAttribute("t")]
        public BoostTypeId TypeId;

        [JsonAttribute("p")]
        public int BoostPercentage;

        [JsonAttribute("d")]
        public DateTime Until;

        public ResourceConsumptionBonusBoost()
        {
        }

        public ResourceConsumptionBonusBoost Clone()
        {
            return new ResourceConsumptionBonusBoost
            {
                BoostPercentage = BoostPercentage,
                TypeId = TypeId,
                Until = Until
            };
        }
    }
}
