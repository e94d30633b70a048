/*
 * Sets up the Nords black market resources tab with three category groups: the uranium, titanite
 * and money kits together, resource acceleration, and special items. After the base load it fills
 * a list of upgrade items from the special items.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Nords.Forms.BlackMarket.Misc;

namespace Assets.ViewModel.Nords.Forms.BlackMarket
{
    public class NordsResourcesContext : BlackMarketResourcesContext
    {
        public readonly ContextList<BlackMarketUpgradeItemContext> UpgradeItems = new ContextList<BlackMarketUpgradeItemContext>();
        
        public NordsResourcesContext()
            : base(
                new GroupLink(Categories.UraniumKits, Categories.TitaniteKits, Categories.MoneyKits),
                new GroupLink(Categories.ResourceAcceleration),
                new GroupLink(Categories.SpecialItems))
        {
        }

        protected override void LoadData(UserReadContext user)
        {
            base.LoadData(user);

            // Uses the AllItems state, unlike the BuyableItems state the items tab uses for its
            // lists.
            UpgradeItems.Set(BlackMarketItemsProvider.GetSpecialItems(user, BlackMarketItemsProvider.State.AllItems));
        }
    }
}
