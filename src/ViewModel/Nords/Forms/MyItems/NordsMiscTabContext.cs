/*
 * Extends the misc items tab of the My Items form with this faction's boost item contexts and a
 * list of inventory keys. The constructor names the categories grouped in this tab. FillData lets
 * the base fill its data first, then rebuilds the boosts collection and InventoryKeys.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Nords.Forms.BlackMarket.Boosts;
using Assets.ViewModel.Nords.Forms.BlackMarket.Misc;

namespace Assets.ViewModel.Nords.Forms.MyItems
{
    internal class NordsMiscTabContext : MiscItemsTabContext
    {
        #region Fields
        /// <summary>
        /// Inventory keys the user owns, rebuilt with BlackMarketInventoryKeyContext entries on
        /// each FillData.
        /// </summary>
        public readonly ContextList<BlackMarketItemBaseContext> InventoryKeys = new ContextList<BlackMarketItemBaseContext>();
        #endregion

        #region Protected Methods

        /// <summary>
        ///     Обработчик заполнения контекста данными пользователя.
        ///     Здесь используются закэшированные данные из <paramref name="user" />.
        /// </summary>
        /// <param name="user">Объект, содержащий данные пользователя.</param>
        protected override void FillData(UserReadContext user)
        {
            base.FillData(user);
            
            // This runs after base.FillData, so the collection ends up holding this faction's
            // boost context type.
            ConstructionBoostsCollection.GetSetter(GetBoostsList(user)).Set<NordsBlackMarketBoostItemContext>();
            
            // OwnItemsOnly limits the list to keys already in the user's inventory.
            InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketInventoryKeyContext>();
        }

        #endregion

        /// <summary>
        /// These nine categories are passed to the base as one group link for this tab.
        /// </summary>
        public NordsMiscTabContext()
            : base( 
                    new MultiTabContext<Categories>.GroupLink(
                        Categories.InventoryKeys,
                        Categories.BlueLightItem,
                        Categories.VipItems,
                        Categories.GemChests,
                        Categories.GemRemovals,
                        Categories.SpecialItems,
                        Categories.Boosts,
                        Categories.ResetDailyItem,
                        Categories.MiscItems))
        {}
    }
}
