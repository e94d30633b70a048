using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Priced boost that adds BoostValue to a favorites-related limit.
    /// </summary>
    public class ExtraFavoriteUsersBoostType
    {
        [JsonAttribute("i")]
        public ExtraFavoriteUsersBoostTypeId TypeId;

        [JsonAttribute("r")]
        public Resources Price;

        [JsonAttribute("b")]
        public int BoostValue;
    }
}
