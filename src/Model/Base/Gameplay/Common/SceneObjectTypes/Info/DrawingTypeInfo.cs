/*
 * Plain data for a drawing type: part count, price per part, a selling coefficient and an optional
 * trade-block flag.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class DrawingTypeInfo {
        [JsonAttribute("p")]
        public int PartsCount;
        [JsonAttribute("s")]
        public double MiningPerHourSellKoeff;
        [JsonAttribute("c")]
        public Resources PricePerPart;
        [JsonAttribute("b")]
        public bool? IsBlockedForTrade;
    }
}
