/*
 * Price and timing for one level of a saleable type: normal and instant prices, construction and
 * destruction seconds, an optional user-level requirement, required objects, block and dust
 * prices, and an additional-level flag.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class SaleableLevelInfo {
        [JsonAttribute("p")]
        public Resources Price;
        [JsonAttribute("c")]
        public long ConstructionSeconds;
        [JsonAttribute("n")]
        public Resources InstantPrice;
        [JsonAttribute("d")]
        public long DestructionSeconds;
        [JsonAttribute("l")]
        public int? RequiredUserLevel;
        [JsonAttribute("ro")]
        public RequiredObject[] RequiredObjects;
        [JsonAttribute("b")]
        public int ConstructionBlockPrice;
        [JsonAttribute("u")]
        public double DustPrice;
        [JsonAttribute("a")]
        public bool IsAdditionalLevel;
    }
}
