/*
 * Prepares empty before-lists only for the boost kinds a black market item carries. A list left
 * null means the item does not touch that kind of boost.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Base.Gameplay.Common
{
    public class BoostUndoState
    {
        public List<ResourceMiningBoost> MiningBoostsBefore;
        public List<ResourceConsumptionBonusBoost> ConsumptionBoostsBefore;

        public BoostUndoState(BlackMarketItem item)
        {
            // The consumption list and the mining list are decided independently, so an item
            // carrying both kinds gets both lists.
            if (item.ResourceConsumptionData != null)
                ConsumptionBoostsBefore = new List<ResourceConsumptionBonusBoost>();
            if (item.ResourcesBoostData != null)
                MiningBoostsBefore = new List<ResourceMiningBoost>();
        }
    }
}
