/*
 * Builds the owned-items "misc" tab by loading the user's own black-market items into separate
 * public ContextList fields, one list per category. FillData fills most lists from
 * BlackMarketItemsProvider queries limited to owned items, and fills mission chests and blue-light
 * items from two local scans of the user's items. For each list, FillData also chooses the context
 * class that wraps each entry. The base class finds these lists by reflection over public fields
 * and sums their item amounts into ItemsCount after each fill, so a new public ContextList field
 * here is counted without further wiring. Mission chests call MarkAsDirty when their recharge
 * finishes.
 */
namespace Assets.ViewModel.Base.Forms.MyItems
{
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Contextes.Tabs;
    using Assets.ViewModel.Base.Forms.BlackMarket;
    using Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
    using Assets.ViewModel.Base.Forms.BlackMarket.MiscItems;
    using Assets.ViewModel.Base.Forms.BlackMarket.OwnItems;
    using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
    using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using System.Collections.Generic;

    public abstract class MiscItemsTabContext : MyItemsBaseTabContext
    {
        /// <summary>
        /// The lists stay public and readonly because the base class finds them with a one-time
        /// reflection scan of public fields. A private field or a property would be left out of
        /// ItemsCount.
        /// </summary>
        public readonly ContextList<BlackMarketItemBaseContext> BlueLightItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipActivatorsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipPointsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ConstructionBlocksCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> MissionChests = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> GemChestsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> GemRemovalsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ConstructionBoostsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ResetDailyCollection = new ContextList<BlackMarketItemBaseContext>();

        protected MiscItemsTabContext(params GroupLink[] links) : base(links)
        {
        }

        /// <summary>
        /// The base Refresh calls this just before it sums amounts, so only what is filled here
        /// counts toward ItemsCount. Each GetSetter call takes a sequence of Parameters, and
        /// Set&lt;T&gt; picks the context class that wraps each entry. Gem chests and gem removals
        /// share one class, and the three VIP lists share another.
        /// </summary>
        protected override void FillData(UserReadContext user)
        {
            // The two local scans are lazy iterators, so they run only as the setter consumes
            // them.
            MissionChests.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(this.GetMissionChests(user)).Set<BlackMarketChestItemContext>();
            BlueLightItemsCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(this.GetBluelightItems(user)).Set<BlackMarketBlueLightItem>();
            GemRemovalsCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetGemRemovalItems(user, BlackMarketItemsProvider.State.OwnItemsOnly, true)).Set<BlackMarketGemChestRemovalItemContext>();
            GemChestsCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetGemChestItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketGemChestRemovalItemContext>();
            VipItemsCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetVipItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketVipItemContext>();
            // Activators are looked up for the user's current VIP level, so a level change only
            // shows up after another fill.
            VipActivatorsCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetVipActivators(user, user.Vip.VipLevel, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketVipItemContext>();
            VipPointsCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetVipPoints(user, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketVipItemContext>();
            ConstructionBlocksCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketConstructionBlocksContext>();
            ResetDailyCollection.GetSetter<BlackMarketItemBaseContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.OwnItemsOnly, ResourceTypeId.GoldMoney)).Set<BlackMarketResetDailyItemContext>();
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsList(UserReadContext user) => 
            BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);

        /// <summary>
        /// Matches each rechargeable chest type against every owned item by comparing the owned
        /// TypeId, cast to int, with the catalog Id. Output is grouped in catalog order, and within
        /// a type it follows the owned order. Two owned chests of one type give two entries, and an
        /// unowned type gives none.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetMissionChests(UserReadContext user)
        {
            foreach (BlackMarketItem item in BlackMarketItemsProvider.rechargeableChestTypes)
            {
                // A fresh enumerator for each catalog entry means the owned items are scanned once
                // per chest type, so 3 types and 10 owned items give 30 comparisons.
                IEnumerator<UserBlackMarketItem> ownedItems = user.BlackMarket.Items.GetEnumerator();
                while (ownedItems.MoveNext())
                {
                    UserBlackMarketItem marketItem = ownedItems.Current;
                    if ((int) marketItem.TypeId == item.Id)
                    {
                        BlackMarketItemBaseContext.Parameters param = GetNewItem(marketItem, item);
                        // Each new Parameters gets its own handler, so any chest finishing its
                        // recharge marks this tab dirty.
                        param.OnRechargeFinished += () => this.MarkAsDirty();
                        yield return param;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same matching as GetMissionChests over the rechargeable items, but adds no
        /// recharge hook, so these entries never mark the tab dirty.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBluelightItems(UserReadContext user)
        {
            foreach (BlackMarketItem item in BlackMarketItemsProvider.rechargeableItems)
            {
                IEnumerator<UserBlackMarketItem> ownedItems = user.BlackMarket.Items.GetEnumerator();
                while (ownedItems.MoveNext())
                {
                    UserBlackMarketItem marketItem = ownedItems.Current;
                    if ((int) marketItem.TypeId == item.Id)
                    {
                        yield return GetNewItem(marketItem, item);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs one owned item with its catalog entry: the id, time added and expiry flag come
        /// from the owned item, and Item comes from the catalog.
        /// </summary>
        private static BlackMarketItemBaseContext.Parameters GetNewItem(UserBlackMarketItem item, BlackMarketItem chest) => 
            new BlackMarketItemBaseContext.Parameters(1) { 
                UserItemId = new long?(item.Id),
                Item = chest,
                TimeAdded = item.TimeAdded,
                IsExpirable = item.IsExpirable
            };
    }
}
