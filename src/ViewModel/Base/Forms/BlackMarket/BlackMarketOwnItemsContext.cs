/*
 * Builds the list of black market items the player already owns, split into sections such as
 * crystals, resource packs, boosts, VIP items, chests and teleports. Refresh first fills every
 * section collection from the static black market catalogue or from BlackMarketItemsProvider,
 * keeping only entries whose owned count is above zero. It then sets one visibility flag per
 * section from that section's count, plus NoItems for the all-empty case. The fill must come
 * before the flags, because SetParameters only reads the counts that FillData has just written.
 * Crystals and resource kits are built here from static data, with their own sort order and Index
 * numbering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Construction;
using Assets.Model.Base.Gameplay.Shop.BlackMarket;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.GemChestRemoval;
using Assets.ViewModel.Base.Forms.BlackMarket.OwnItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.ViewModel.Base.Forms.BlackMarket.Teleport;
using Assets.ViewModel.Base.Forms.BlackMarket.VIPItems;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    /// <summary>
    /// Holds one ContextList per inventory section and a matching BoolProperty that is true when
    /// that section has at least one owned entry.
    /// </summary>
    public class BlackMarketOwnItemsContext : RefreshableContext
    {
        /// <summary>
        /// Both crystals and resource packs use BlackMarketResourcesItemsContext but are filled
        /// from different queries, GetCrystalsList and GetResourcesKits.
        /// </summary>
        public readonly ContextList<BlackMarketResourcesItemsContext> CrystalsCollection = new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketResourceBoostContext> ResourcesBoostsCollection = new ContextList<BlackMarketResourceBoostContext>();
        public readonly ContextList<BlackMarketBoostItemContext> BoostsCollection = new ContextList<BlackMarketBoostItemContext>();
        public readonly ContextList<BlackMarketResourcesItemsContext> ResourcesPacksCollection = new ContextList<BlackMarketResourcesItemsContext>();
        public readonly ContextList<BlackMarketTeleportItemContext> TeleportItemsCollection = new ContextList<BlackMarketTeleportItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipItemsCollection = new ContextList<BlackMarketVipItemContext>();
        /// <summary>
        /// The three VIP lists share one item context type and differ only in the provider call
        /// that fills them.
        /// </summary>
        public readonly ContextList<BlackMarketVipItemContext> VipActivatorsCollection = new ContextList<BlackMarketVipItemContext>();
        public readonly ContextList<BlackMarketVipItemContext> VipPointsCollection = new ContextList<BlackMarketVipItemContext>();
        public readonly ContextList<BlackMarketConstructionItemContext> ConstructionBlocksCollection = new ContextList<BlackMarketConstructionItemContext>();
        public readonly ContextList<BlackMarketBoostItemContext> SendingTroopsBoostItemsCollection = new ContextList<BlackMarketBoostItemContext>();

        public readonly ContextList<BlackMarketChestItemContext> MissionChests = new ContextList<BlackMarketChestItemContext>();
        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemChestsCollection = new ContextList<BlackMarketGemChestRemovalItemContext>();
        public readonly ContextList<BlackMarketGemChestRemovalItemContext> GemRemovalsCollection = new ContextList<BlackMarketGemChestRemovalItemContext>();

        public readonly BoolProperty ResourcesPacksVisibility = new BoolProperty();
        public readonly BoolProperty CrystalsVisibility = new BoolProperty();
        public readonly BoolProperty ResourcesBoostsVisibility = new BoolProperty();
        public readonly BoolProperty BoostsVisibility = new BoolProperty();
        public readonly BoolProperty VipItemsVisibility = new BoolProperty();
        public readonly BoolProperty VipActivatorsVisibility = new BoolProperty();
        public readonly BoolProperty VipPointsVisibility = new BoolProperty();
        public readonly BoolProperty ConstructionBlocksVisibility = new BoolProperty();
        public readonly BoolProperty MissionChestVisibility = new BoolProperty();
        public readonly BoolProperty ShowSendingTroopsBoosts = new BoolProperty();

        public readonly BoolProperty GemChestsVisibility = new BoolProperty();
        public readonly BoolProperty GemRemovalsVisibility = new BoolProperty();

        /// <summary>
        /// Set from every section flag and the teleport count together, so it is true only when the
        /// player owns nothing shown here.
        /// </summary>
        public readonly BoolProperty NoItems = new BoolProperty();



        /// <summary>
        /// Registers the black market's ItemsChanged notification with the subscriber for this
        /// context.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }
        /// <summary>
        /// Virtual so a derived context can fill a different set of sections, but the section names
        /// and types must still match what SetParameters reads.
        /// </summary>
        protected virtual void FillData(UserReadContext user)
        {
            GemRemovalsCollection.Set(GetGemRemovals(user));
            GemChestsCollection.Set(GetGemChests(user));
            VipItemsCollection.Set(GetVipItemsList(user));
            VipActivatorsCollection.Set(GetVipActivators(user));
            VipPointsCollection.Set(GetVipPoints(user));
            ConstructionBlocksCollection.Set(GetConstructionBlocks(user));
            MissionChests.Set(GetMissionChests(user));
            ResourcesPacksCollection.Set(GetResourcesKits(user));
            CrystalsCollection.Set(GetCrystalsList(user));
            BoostsCollection.Set(GetBoostsList(user));
            SendingTroopsBoostItemsCollection.Set(GetBoostsSendingTroopsList(user));
            ResourcesBoostsCollection.Set(GetResourcesBoostsList(user));
            TeleportItemsCollection.Set(GetTeleportsList(user));
        }
        /// <summary>
        /// Reads only the collection counts written by FillData, so it must run after it. The user
        /// argument is used only for the sending-troops list.
        /// </summary>
        protected void SetParameters(UserReadContext user)
        {
            CrystalsVisibility.Set(CrystalsCollection.Count > 0);
            BoostsVisibility.Set(BoostsCollection.Count > 0);
            ResourcesBoostsVisibility.Set(ResourcesBoostsCollection.Count > 0);
            VipItemsVisibility.Set(VipItemsCollection.Count > 0);
            ResourcesPacksVisibility.Set(ResourcesPacksCollection.Count > 0);
            VipActivatorsVisibility.Set(VipActivatorsCollection.Count > 0);
            VipPointsVisibility.Set(VipPointsCollection.Count > 0);
            ConstructionBlocksVisibility.Set(ConstructionBlocksCollection.Count > 0);
            MissionChestVisibility.Set(MissionChests.Count > 0);
            GemChestsVisibility.Set(GemChestsCollection.Count > 0);
            GemRemovalsVisibility.Set(GemRemovalsCollection.Count > 0);

            // The sending-troops section's visibility is only updated when movement boosts are
            // enabled in the app settings.
            if (AppModel.Settings.Features.MovementBoostsEnabled)
            {
                GetBoostsSendingTroopsList(user);
                ShowSendingTroopsBoosts.Set(SendingTroopsBoostItemsCollection.Count > 0);
            }

            // NoItems is true only when every section, teleports included, is empty.
            NoItems.Set(!CrystalsVisibility && !BoostsVisibility && !ResourcesBoostsVisibility &&
                        !VipItemsVisibility && !ResourcesPacksVisibility && !VipActivatorsVisibility && !VipPointsVisibility &&
                        !GemChestsVisibility && !GemRemovalsVisibility &&
                        !ConstructionBlocksVisibility && !MissionChestVisibility && !ShowSendingTroopsBoosts &&
                        TeleportItemsCollection.Count == 0);
        }

        /// <summary>
        /// Called with the current user. GetMissionChests also hands this method to each chest as
        /// OnCancelDeal, so cancelling a chest deal rebuilds every section.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            FillData(user);
            SetParameters(user);
        }
        /// <summary>
        /// Keeps only inventory key entries with an owned count above zero. Like the other
        /// provider-based queries, the result is a lazy LINQ sequence that is evaluated when
        /// enumerated.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetIventoryKeys(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetInventoryKeyItems(true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        /// <summary>
        /// Each of the provider-based methods below follows the same pattern: take the provider's
        /// candidate parameters for one category and drop those the user owns none of.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemRemovals(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetGemRemovalItems(user, true, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemChests(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetGemChestItems(user, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipActivators(UserReadContext user)
        {
            // The user's current VIP level is passed to the provider along with the user, so which
            // activators are offered depends on that level.
            return BlackMarketItemsProvider.GetVipActivators(user, user.Vip.VipLevel, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipPoints(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetVipPoints(user, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionBlocks(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetConstructionBlocksItems(user, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        /// <summary>
        /// Unlike the other sections, this walks the static catalogue directly. It picks the items
        /// that carry StaticBonusPackData and counts the user's owned items whose TypeId, cast to
        /// int, equals the catalogue item's Id.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetMissionChests(UserReadContext user)
        {
            List<BlackMarketItemBaseContext.Parameters> allItems = new List<BlackMarketItemBaseContext.Parameters>();
             
            IEnumerator<BlackMarketItem> marketItemSelector = StaticData.Current.BlackMarketData.Items.Where(i => i.StaticBonusPackData != null).GetEnumerator();

            while (marketItemSelector.MoveNext())
            {
                BlackMarketItem item = marketItemSelector.Current;
                var chestsCount = user.BlackMarket.Items.Count(i => (int) i.TypeId == item.Id);
                // One entry is added per chest type, not per owned chest. For example, three owned
                // chests of the same type produce a single entry.
                if (chestsCount > 0)
                {
                    // The description is the localized loot-chest format filled with the item's
                    // bonus pack value, and cancelling the deal re-runs Refresh.
                    var itemParamerters = new BlackMarketItemBaseContext.Parameters
                    {
                        Item = item,
                        Enabled = true,
                        IsOwnItem = true,
                        Description = SafeLocalization.Instance.GetText(LocalizationKeys.ITEM_LOOT_CHEST_DESCRIPTION_FORMAT, item.StaticBonusPackData.Value),
                        OnCancelDeal = Refresh
                    };

                    allItems.Add(itemParamerters);
                }
            }
            return allItems;
        }

        /// <summary>
        /// Delegates to GetResourceKitItems, so resource packs come out grouped by resource type.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourcesKits(UserReadContext user)
        {
            return GetResourceKitItems(user);
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipItemsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetVipItems(user, true).Where(context =>
            {
                return  user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetCrystalsList(UserReadContext user)
        {
            return GetCrystalItems(user);
        }

        /// <summary>
        /// The boosts section is filled from the provider's construction items, while the
        /// construction blocks section uses a separate provider call.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetConstructionItems(user, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsSendingTroopsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetSendTroopsBoostItems(user, true).Where(ctx => user.BlackMarket.GetItemsCount(ctx.Item) > 0);
        }
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourcesBoostsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetResourceAccelerationItems(user, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportsList(UserReadContext user)
        {
            return BlackMarketItemsProvider.GetTeleportItems(user, true).Where(context =>
            {
                return user.BlackMarket.GetItemsCount(context.Item) > 0;
            });
        }

        /// <summary>
        /// Keeps catalogue items that have resources data with a nonzero GoldMoney amount (checked
        /// by absolute value against double.Epsilon) and an owned count above zero. It then sorts
        /// them ascending by GoldMoney, and Index is the position after sorting. Example: owned
        /// items worth 50 and 10 gold become 10 at Index 0 and 50 at Index 1.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetCrystalItems(UserReadContext user)
        {
            return StaticData.Current.BlackMarketData.Items
                .Where(itemType => itemType != null && itemType.ResourcesData != null && Math.Abs(itemType.ResourcesData.Resources.GoldMoney) > double.Epsilon && user.BlackMarket.GetItemsCount(itemType) > 0)
                .OrderBy(itemType => itemType.ResourcesData.Resources.GoldMoney)
                .Select((itemType, index) => new BlackMarketItemBaseContext.Parameters { IsOwnItem = true, Index = index, Item = itemType });
        }

        /// <summary>
        /// Groups appear in the fixed order Uranium, Titanite, Money, Biochips. Each group numbers
        /// its own Index from 0, so the same Index value repeats across groups.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceKitItems(UserReadContext user)
        {
            return
                CreateResKitCollection(user, ResourceTypeId.Uranium)
                    .Concat(CreateResKitCollection(user, ResourceTypeId.Titanite))
                    .Concat(CreateResKitCollection(user, ResourceTypeId.Money))
                    .Concat(CreateResKitCollection(user, ResourceTypeId.Biochips));
        }

        /// <summary>
        /// Builds the owned kits whose resources map to resTypeId according to
        /// BlackMarketItemHelper.GetResourceTypeId. It is an iterator, so the query, sort and
        /// yields run only when the sequence is enumerated.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> CreateResKitCollection(UserReadContext user, ResourceTypeId resTypeId)
        {
            List<BlackMarketItem> items = StaticData.Current.BlackMarketData.Items;

            // ToList materialises the filtered items so they can be sorted in place before indexes
            // are assigned.
            var resKitItems = items
                .Where(item => item.ResourcesData != null &&
                               user.BlackMarket.GetItemsCount(item) > 0 &&
                               BlackMarketItemHelper.GetResourceTypeId(item.ResourcesData.Resources) == resTypeId)
                                .ToList();

            // Orders kits ascending by uranium amount, then titanite, then money. For example,
            // kits with uranium 5 and 5 but titanite 2 and 1 end up with the titanite 1 kit first.
            resKitItems.Sort((item, marketItem) =>
            {
                    Resources res = item.ResourcesData.Resources;
                    Resources otherRes = marketItem.ResourcesData.Resources;


                    int cmp = res.Uranium.CompareTo(otherRes.Uranium);
                    if (cmp != 0)
                        return cmp;

                    cmp = res.Titanite.CompareTo(otherRes.Titanite);
                    if (cmp != 0)
                        return cmp;

                    return res.Money.CompareTo(otherRes.Money);
            });

            // Index follows the sorted position within this resource type only.
            for (int i = 0; i < resKitItems.Count; i++)
            {
                var resItem = new BlackMarketItemBaseContext.Parameters()
                    {
                        IsOwnItem = true,
                        Index = i,
                        Item = resKitItems[i]
                    };


                yield return resItem;
            }
        }


    }
}
