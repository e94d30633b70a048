/*
 * Fills the sector tab of the owned-items view with three lists of owned items: additional raid
 * locations, teleports and auto-hide items. Each list is loaded from a BlackMarketItemsProvider
 * query restricted to OwnItemsOnly and gets the context type passed to Set. Only the teleport list
 * is reordered, by each item's gold price for the user.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.ViewModel.Base.Forms.BlackMarket.Teleport;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    public class SectorItemsTabContext : MyItemsBaseTabContext
    {
        #region Constructor

        /// <summary>
        /// The group link ties this tab to four categories: teleports, unit auto-hide, new
        /// locations and sector items.
        /// </summary>
        public SectorItemsTabContext() : base(
            new MultiTabContext<Categories>.GroupLink(Categories.Teleports, Categories.UnitsAutoHideItem, Categories.NewLocationsItem,
                Categories.SectorItems))
        {
        }

        #endregion

        #region ContextLists

        public readonly ContextList<BlackMarketItemBaseContext> TeleportItemsCollection =
            new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AutoHideItemsCollection =
            new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AdditionalRaidLocationsItems =
            new ContextList<BlackMarketItemBaseContext>();

        #endregion

        #region Overrides of MyItemsBaseTabContext

        /// <summary>
        /// The three lists are filled independently, so their order here has no effect on the
        /// result.
        /// </summary>
        protected override void FillData(UserReadContext user)
        {
            AdditionalRaidLocationsItems.GetSetter(BlackMarketItemsProvider.GetAdditionalRaidLocationsItems(user,
                BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketAdditionalRobberyItemContext>();

            TeleportItemsCollection.GetSetter(GetTeleportsList(user))
                .Set<BlackMarketTeleportItemContext>();

            AutoHideItemsCollection.GetSetter(BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketAutoHideItemContext>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// OrderBy is deferred and stable: GetPrice runs for each item only when the sequence is
        /// enumerated, and teleports with equal gold prices keep the provider's order.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetTeleportItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)
                .OrderBy(parameters => parameters.Item.GetPrice(user).GoldMoney);
        }

        #endregion
    }
}
