/*
 * Strategy troops tab of the Nords black market; its only change from the base is that each item
 * parameter becomes a NordsBlackMarketTroopItemContext.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.TroopItems;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Troops
{
    internal class NordsBlackMarketStrategyTroopsTabContext : BlackMarketStrategyTroopsTabContext
    {
        public NordsBlackMarketStrategyTroopsTabContext()
        { }

        protected override void SetCollection(IEnumerable<BlackMarketItemBaseContext.Parameters> list)
        {
            // The setter builds one Nords troop item for each parameter in the list.
            Collection.GetSetter(list).Set<NordsBlackMarketTroopItemContext>();
        }
    }
}
