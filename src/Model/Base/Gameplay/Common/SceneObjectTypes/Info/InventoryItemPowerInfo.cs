using Assets.Model.Base.Gameplay.Artifacts;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {

    /// <summary>
    /// A bonus of inventory items: the troop group it goes to, whether it adds attack or defence,
    /// and its value at each level, counted from 0.
    /// </summary>
    public class InventoryItemPowerInfo {
        [JsonAttribute("g")]
        public TroopsGroupId Group;
        [JsonAttribute("a")]
        public bool IsAttacking;
        [JsonAttribute("t")]
        public PowerType Type;
        [JsonAttribute("v")]
        public double[] Values;

        /// <summary>
        /// The bonus at the given level. Artifacts add nothing to an item's bonus here.
        /// </summary>
        public PowerBonus GetPowerBonus(int level, UserArtifactData artifacts) {
            return new PowerBonus { Type = Type, Value = Values[level] };
        }

        public int GetMaxLevelValue() {
            return Values.Length - 1;
        }
    }
}
