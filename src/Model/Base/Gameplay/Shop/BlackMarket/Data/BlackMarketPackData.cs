using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Upgrade pack payload; checked before every other payload except the inventory chest pair.
    /// </summary>
    public class BlackMarketPackData
    {
        [JsonAttribute("t")]
        public BlackMarketPackType Type;

        [JsonAttribute("c")]
        public int ItemCount;

        /// <summary>
        /// Set on the artefact packs the wrapper's goods give, one per technology with chests.
        /// </summary>
        [JsonSkip]
        public bool IsArtifact;
    }
}
