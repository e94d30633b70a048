/*
 * JSON description of one mine type: the resource it yields, its total resources, density per DAU,
 * and optional minimum and maximum attacker levels, which are null when absent.
 */
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.DynamicMines
{
    public class MineTypeInfo
    {
        [JsonAttribute("r")]
        public ResourceTypeId ResourceTypeId;

        [JsonAttribute("c")]
        public int ResourcesTotal;

        [JsonAttribute("d")]
        public int DensityPerDau;

        [JsonAttribute("n")]
        public int? AttackersMinimalLevel;

        [JsonAttribute("x")]
        public int? AttackersMaximalLevel;
    }
}
