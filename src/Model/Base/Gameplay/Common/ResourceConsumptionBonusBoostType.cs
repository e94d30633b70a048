/*
 * Describes a consumption bonus boost offer read from JSON: its type, its percentage, a Resources
 * price and a period.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common
{
    public class ResourceConsumptionBonusBoostType
    {
        [JsonAttribute("t")]
        public BoostTypeId BoostTypeId;

        [JsonAttribute("s")]
        public int Percentage;

        [JsonAttribute("r")]
        public Resources Price;

        [JsonAttribute("p")]
        public double Period;

        public ResourceConsumptionBonusBoostType()
        {
        }

    }
}
