using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Bonus payload pointing at a pack by id; receiving such an item raises a notification.
    /// </summary>
    public class StaticBonusPackData
    {
        [JsonAttribute("i")]
        public int PackId;

        /// <summary>
        /// The pack id, the one value the data holds.
        /// </summary>
        public int Value { get { return PackId; } }
    }
}
