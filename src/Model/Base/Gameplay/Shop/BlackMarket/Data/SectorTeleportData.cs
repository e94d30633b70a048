/*
 * JSON payload holding one flag, Random, read from key "r".
 */
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class SectorTeleportData
    {
        [JsonAttribute("r")]
        public bool Random;
    }
}
