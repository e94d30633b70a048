/*
 * Fills the resources tab of the owned-items view: FillData asks BlackMarketItemsProvider for
 * items the user owns and loads them into four context lists, each with its own context type
 * passed to Set. Crystal items are chosen by a nonzero GoldMoney amount, and boosts come straight
 * from the provider. Both kit lists go through CreateResKitCollection, which filters by resource
 * type and then sorts by resource amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.ViewModel.Base.Forms.MyItems
{
    public class ResourcesItemsTabContext : MyItemsBaseTabContext
    {
        #region ContextLists

        public readonly ContextList<BlackMarketItemBaseContext> CrystalsCollection =
            new ContextList<BlackMarketItemBaseContext>();

        public readonly ContextList<BlackMarketItemBaseContext> ConstructionItemsPacksCollection =
            new ContextList<BlackMarketItemBaseContext>();

        public readonly ContextList<BlackMarketItemBaseContext> ResourcesPacksCollection =
            new ContextList<BlackMarketItemBaseContext>();

        public readonly ContextList<BlackMarketItemBaseContext> ResourcesBoostsCollection =
            new ContextList<BlackMarketItemBaseContext>();

        #endregion

        #region Constructor

        /// <summary>
        /// The group link binds this tab to six categories: the three kit kinds, resource items,
        /// resource acceleration and construction items.
        /// </summary>
        public
            ResourcesItemsTabContext() : base(
                new MultiTabContext<Categories>.GroupLink(Categories.MoneyKits, Categories.TitaniteKits,
                    Categories.UraniumKits, Categories.ResourceItems, Categories.ResourceAcceleration, Categories.ConstructionItems))
        {
        }

        #endregion

        #region Overrides of MyItemsBaseTabContext

        /// <summary>
        /// Each list is loaded from its own provider query, so the four assignments do not depend
        /// on one another's order.
        /// </summary>
        protected override void FillData(UserReadContext user)
        {
            CrystalsCollection.GetSetter(GetCrystalItems(user)).Set<BlackMarketResourcesItemsContext>();
            ResourcesBoostsCollection.GetSetter(GetResourcesBoostsList(user)).Set<BlackMarketResourceBoostContext>();
            ResourcesPacksCollection.GetSetter(GetResourceKitItems(user)).Set<BlackMarketResourcesItemsContext>();
            // Construction packs use the same filter and sort as the other kits, restricted to the
            // ConstructionItems resource type.
            ConstructionItemsPacksCollection.GetSetter(CreateResKitCollection(user, ResourceTypeId.ConstructionItems))
                .Set<BlackMarketConstructionItemsContext>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// An item counts as a crystal item when the absolute value of its GoldMoney exceeds
        /// double.Epsilon, so any nonzero amount passes, negative ones included. The third selector
        /// yields GoldMoney cast to int, which truncates: 2.7 becomes 2.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetCrystalItems(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetMergedItems(user, BlackMarketItemsProvider.State.OwnItemsOnly,
                i => Math.Abs(i.ResourcesData.Resources.GoldMoney) > double.Epsilon, i => true, i => (int) i.ResourcesData.Resources.GoldMoney,
                default(BlackMarketItemTypeId));
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourcesBoostsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetResourceAccelerationItems(user,
                BlackMarketItemsProvider.State.OwnItemsOnly);
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceKitItems(UserReadContext user)
        {
            return
                CreateResKitCollection(user, ResourceTypeId.Uranium, ResourceTypeId.Titanite, ResourceTypeId.Money, ResourceTypeId.Biochips);
        }

        /// <summary>
        /// Keeps owned items whose resource type is one of resTypes, so an empty resTypes gives an
        /// empty list. The result is sorted ascending by Biochips, then Money, Titanite, Uranium
        /// and ConstructionItems. For example, two packs with 0 Biochips and Money 100 and 50 put
        /// the 50 pack first.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> CreateResKitCollection(UserReadContext user,
            params ResourceTypeId[] resTypes)
        {
            var list = BlackMarketItemsProvider.GetMergedItems(user, BlackMarketItemsProvider.State.OwnItemsOnly, i => resTypes.Contains(i.ResourcesData.Resources.GetResourceTypeId()),
                    i => true, i => i.Id, default(BlackMarketItemTypeId)).ToList();
            // List.Sort is not stable, so items equal on all five amounts can come out in any
            // relative order.
            list.Sort((item1, item2) =>
            {
                var res1 = item1.Item.ResourcesData.Resources;
                var res2 = item2.Item.ResourcesData.Resources;
                int result;
                result = res1.Biochips.CompareTo(res2.Biochips);
                if (result != 0) return result;
                result = res1.Money.CompareTo(res2.Money);
                if (result != 0) return result;
                result = res1.Titanite.CompareTo(res2.Titanite);
                if (result != 0) return result;
                result = res1.Uranium.CompareTo(res2.Uranium);
                if (result != 0) return result;
                result = res1.ConstructionItems.CompareTo(res2.ConstructionItems);
                return result;
            });
            return list;
        }

        #endregion
    }
}
