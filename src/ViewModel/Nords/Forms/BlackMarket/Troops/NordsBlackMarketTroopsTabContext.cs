/*
 * Troops tab of the Nords black market for the category given to the constructor. It creates
 * NordsBlackMarketTroopItemContext entries in place of the base item type.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.TroopItems;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Troops
{
    internal class NordsBlackMarketTroopsTabContext : BlackMarketTroopsTabContext
    {
        public NordsBlackMarketTroopsTabContext(Categories tab)
            : base(tab)
        { }

        protected override void SetCollection(IEnumerable<BlackMarketItemBaseContext.Parameters> list)
        {
            // Same item conversion as the strategy troops tab, so both tabs show Nords troop
            // items.
            Collection.GetSetter(list).Set<NordsBlackMarketTroopItemContext>();
        }
    }
}
