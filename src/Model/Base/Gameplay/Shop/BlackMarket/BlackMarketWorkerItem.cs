using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket
{
    /// <summary>
    /// A black market offer of a worker, with the worker's art and level. The static data loads
    /// every item as a plain BlackMarketItem, so no item is one of these yet.
    /// </summary>
    public class BlackMarketWorkerItem : BlackMarketItem
    {
        public ConstructionWorkerData WorkerData { get { return ConstructionWorkersData; } }
        public int Level;
        public int MaxLevelForCurrentAccountLevel;
    }
}
