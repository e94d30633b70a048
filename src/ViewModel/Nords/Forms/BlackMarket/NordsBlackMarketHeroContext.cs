/*
 * Hero tab of the black market, which sorts buyable inventory keys, artefact packs, vip items and
 * construction blocks into separate lists. Refresh runs when the user's black market items change
 * and refills all four lists from the user's black market data. The artefacts category is allowed
 * only while BlackMarketItemHelper.HaveArtefacts reports artefacts. Otherwise both TrySetData and
 * Refresh fall back to the inventory keys category.
 */
using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;
using Assets.ViewModel.Nords.Forms.BlackMarket.Misc;

namespace Assets.ViewModel.Nords.Forms.BlackMarket
{
    public class NordsBlackMarketHeroContext : MultiTabContext<Categories>
    {
        /// <summary>
        /// Category used whenever the requested or current category cannot be shown.
        /// </summary>
        const Categories BackupCat = Categories.InventoryKeys;

        public readonly ContextList<BlackMarketInventoryKeyContext> InventoryKeys = new ContextList<BlackMarketInventoryKeyContext>();
        public readonly ContextList<SpecialPacksContext> ArtefactItems = new ContextList<SpecialPacksContext>();
        public readonly ContextList<BlackMarketConstructionBlocksContext> ConstructionBlocks = new ContextList<BlackMarketConstructionBlocksContext>();
        public readonly ContextList<BlackMarketVipItemContext> SpecialItems = new ContextList<BlackMarketVipItemContext>();

        /// <summary>
        /// Three groups are linked here. Construction blocks are still filled in Refresh but get no
        /// group link of their own.
        /// </summary>
        public NordsBlackMarketHeroContext()
            : base(
            new GroupLink(Categories.InventoryKeys),
            new GroupLink(Categories.Artefacts),
            new GroupLink(Categories.SpecialItems)
        )
        {
            
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh is driven by changes to the user's black market items.
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }


        public override bool TrySetData(Categories cat)
        {
            return base.TrySetData(MustChangeCategory(cat) ? BackupCat : cat);
        }

        protected override void Refresh(UserReadContext user)
        {
            InventoryKeys.Set(BlackMarketItemsProvider.GetInventoryKeyItems(user, BlackMarketItemsProvider.State.BuyableItems));
            ArtefactItems.GetSetter<SpecialPacksContext, int>(GetArtefactItems(user)).Set<SpecialPacksContext>(user);
            SpecialItems.GetSetter<BlackMarketVipItemContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetVipItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<BlackMarketVipItemContext>();
            ConstructionBlocks.GetSetter<BlackMarketConstructionBlocksContext, BlackMarketItemBaseContext.Parameters>(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.BuyableItems)).Set<BlackMarketConstructionBlocksContext>();

            // If artefacts disappear while that category is active, the tab switches back to
            // inventory keys after the lists are refilled.
            if (MustChangeCategory(Data))
                TrySetData(BackupCat);
        }

        bool MustChangeCategory(Categories category)
        {
            // Opens its own user read context, because TrySetData receives no user context to pass
            // in.
            using (UserReadContext ctx = AppModel.ReadUserOrUseCurrent())
                return category == Categories.Artefacts && !BlackMarketItemHelper.HaveArtefacts(ctx);
        }

        static IEnumerable<int> GetArtefactItems(UserReadContext user)
        {
            // For each goods key, yields the id of the first pack marked as an artefact. A key
            // with no such pack yields nothing, so there is at most one id per key.
            foreach (var item in user.BlackMarket.BlackMarketGoods.Keys)
            {
                var data = user.BlackMarket.BlackMarketGoods[item].Find(d => d.PackData != null && d.PackData.IsArtifact);
                if (data != null)
                    yield return data.Id;
            }
        }
    }
}
