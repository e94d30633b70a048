/*
 * Builds the Nords variant of the black market items tab. The constructor hands three category
 * groups to the base tab, Subscribe adds technology changes to the base subscriptions, and
 * LoadData fills the Nords-specific collections and flags before handing over to the base loader.
 * Construction and troop-sending boost items are wrapped in NordsBlackMarketBoostItemContext, and
 * the slot key flag is derived from the active gem count and the number of bought slot activators.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.BlackCrystals;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Nords.Forms.BlackMarket.Boosts;

namespace Assets.ViewModel.Nords.Forms.BlackMarket
{
    public class NordsItemsTabContext : ItemsTabContext
    {
        public readonly BlackCrystalsContext ProtoCrystals = new BlackCrystalsContext();
        /// <summary>
        /// Filled on every LoadData from GetConstructionBlocksItems with the BuyableItems state.
        /// </summary>
        public readonly ContextList<BlackMarketConstructionBlocksContext> ConstructionBlocks = new ContextList<BlackMarketConstructionBlocksContext>();
        /// <summary>
        /// Set from the static data's construction blocks quantity check for the user.
        /// </summary>
        public readonly BoolProperty ShowConstructionBlocks = new BoolProperty();

        /// <summary>
        /// Three groups go to the base: VIP items alone, boosts alone, and one shared group holding
        /// the remaining nine categories, ProtoCrystals among them.
        /// </summary>
        public NordsItemsTabContext()
            : base(
                new GroupLink(Categories.VipItems),
                new GroupLink(Categories.Boosts),
                new GroupLink(
                    Categories.Teleports,
                    Categories.ArmyPowerBoosts,
                    Categories.NewLocationsItem,
                    Categories.ResetDailyItem,
                    Categories.GemChests,
                    Categories.GemRemovals,
                    Categories.CancelUnit,
                    Categories.ProtoCrystals,
                    Categories.MiscItems))
        {
        }

        protected override void Subscribe(UserReadContext user)
        {
            base.Subscribe(user);

            // Adds technology changes to the events the base subscribes to, so those changes also
            // reach this tab.
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void LoadData(UserReadContext user)
        {
            ConstructionItemsCollection.GetSetter(BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<NordsBlackMarketBoostItemContext>();
            SendingTroopsBoostItemsCollection.GetSetter(BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<NordsBlackMarketBoostItemContext>();

            // When this is null, both branches below leave SlotKeyEnabled false.
            int? maxCount = user.Gem.ActiveGemsCount;
            int boughtCount = user.BlackMarket.BoughtItems
                                  .Where(item => item.TypeId == BlackMarketItemId.SlotActivator)
                                  .ToList()
                                  .Count;

            // With no activator bought, the key is enabled below 3 active gems. Otherwise 3 minus
            // the active count must exceed the bought count: 1 active and 1 bought gives 2 > 1,
            // which enables it, while 1 active and 2 bought gives 2 > 2, which disables it.
            if (boughtCount == 0)
            {
                SlotKeyEnabled = maxCount.HasValue && maxCount.Value < 3;
            }
            else
            {
                int? freeCount = 3 - maxCount;
                SlotKeyEnabled = freeCount.HasValue && freeCount.Value > boughtCount;
            }

            ConstructionBlocks.Set(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.BuyableItems));
            ShowConstructionBlocks.Set(StaticData.Current.CheckCurrentConstructionBlocksQuantity(user));

            // Base loading runs only after the Nords values above are set.
            base.LoadData(user);
        }
    }
}
