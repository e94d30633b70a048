using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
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

        /// <summary>
        /// The boost on sale with that type id, null when the static data holds none.
        /// </summary>
        public static implicit operator ExtraFavoriteUsersBoostType(ExtraFavoriteUsersBoostTypeId typeId)
        {
            return StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts.SingleOrDefault(b => b.TypeId == typeId);
        }
    }
}
