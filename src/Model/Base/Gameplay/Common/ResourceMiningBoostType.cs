/*
 * A priced mining boost offer read from JSON: its type, its percentage, a Resources price and a
 * period.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common
{
    public class ResourceMiningBoostType
    {
        [JsonAttribute("t")]
        public BoostTypeId BoostTypeId;

        [JsonAttribute("s")]
        public int Percentage;

        [JsonAttribute("r")]
        public Resources Price;

        [JsonAttribute("p")]
        public double Period;

        public ResourceMiningBoostType()
        { }

        /// <summary>
        /// Two offers are equal when BoostTypeId and Percentage match; Price and Period are
        /// ignored. A null argument gives false, and the same instance gives true.
        /// </summary>
        public bool Equals(ResourceMiningBoostType other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.BoostTypeId == BoostTypeId && other.Percentage == Percentage;
        }
    }
}
