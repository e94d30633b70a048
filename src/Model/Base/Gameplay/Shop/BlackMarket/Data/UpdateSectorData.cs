/*
 * JSON payload holding one UpdateSectorType under key "t".
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class UpdateSectorData
    {
        [JsonAttribute("t")]
        public UpdateSectorType Type;
    }
}
