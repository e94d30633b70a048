using System;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    /// <summary>
    /// Bonus payload whose one field holds how long the granted construction worker lasts.
    /// A worker offer (BlackMarketWorkerItem) also names the worker's id and icon.
    /// </summary>
    public class ConstructionWorkerData
    {
        [JsonAttribute("a")]
        public TimeSpan Duration;

        public int Id;
        public string Icon;
    }
}
