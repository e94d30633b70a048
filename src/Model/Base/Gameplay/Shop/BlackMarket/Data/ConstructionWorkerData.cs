using System;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Bonus payload whose one field holds how long the granted construction worker lasts.
    /// </summary>
    public class ConstructionWorkerData
    {
        [JsonAttribute("a")]
        public TimeSpan Duration;
    }
}
