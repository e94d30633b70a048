/*
 * Builds the black market lists the view model shows, one per item category, as sequences of
 * BlackMarketItemBaseContext.Parameters. Most category methods read the static catalog per type id
 * and pass a filter, a usability test and a key function to GetMergedItems, directly or through
 * DefaultGetter. There, items with equal rounded keys collapse into one entry whose count sums the
 * user's holdings, and entries come out in ascending key order. The caller's State decides which
 * items are usable, which key is used and whether unowned entries are dropped. Resource boosts and
 * resource kits are built and sorted separately instead, and the bool overloads map a flag onto
 * State and delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Model.Base.AppModel;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public static class BlackMarketItemsProvider
    {
        /// <summary>
        /// Chooses how a category list is filtered. The usability tests here mostly ask for a price
        /// only in BuyableItems. GetMergedItems drops entries with no owned count only in
        /// OwnItemsOnly, which is also the only state whose entries are marked as own items.
        /// </summary>
        public enum State
        {
            AllItems,
            BuyableItems,
            OwnItemsOnly,
        }

        #region ItemsByType

        /// <summary>
        /// Gives a resource boost its place in the boost list and doubles as its filter, since -1
        /// excludes the item. Money, Titanite and Uranium boosts map to 0, 1 and 2. A boost for
        /// which GetResourceBoostTypeId returns null maps to 3 only while new resource boosts are
        /// enabled, so it sorts after the three. Any other type, and any non-boost item, gives -1.
        /// </summary>
        private static int GetResourceBoostIndex(BlackMarketItem item)
        {
            if (item.ItemTypeId != BlackMarketItemTypeId.ResourceBoostItems)
            {
                return -1;
            }

            var resourceBoostTypeId = item.ResourcesBoostData.Resources.GetResourceBoostTypeId();

            if (resourceBoostTypeId == null)
            {
                return Model.Base.AppModel.Settings.Features.NewResourceBoostsEnabled ? 3 : -1;
            }

            switch (resourceBoostTypeId.Value)
            {
                case ResourceTypeId.Money:
                    return 0;

                case ResourceTypeId.Titanite:
                    return 1;

                case ResourceTypeId.Uranium:
                    return 2;
            }

            return -1;
        }

        /// <summary>
        /// Indexes the catalog by the enum's integer value, so the per-type collection needs a slot
        /// for every type id passed here.
        /// </summary>
        public static IEnumerable<BlackMarketItem> ItemsByType(BlackMarketItemTypeId type)
        {
            return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)type];
        }

        /// <summary>
        /// The chests that recharge (the static bonus packs, mission chests among them) and the
        /// items that do (the bluelight bonus items).
        /// </summary>
        public static IEnumerable<BlackMarketItem> rechargeableChestTypes
        {
            get { return ItemsByType(BlackMarketItemTypeId.StaticBonusPackItems); }
        }

        public static IEnumerable<BlackMarketItem> rechargeableItems
        {
            get { return ItemsByType(BlackMarketItemTypeId.BluelightBonusItems); }
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceAccelerationItems(UserReadContext user, State state)
        {
            var list = new List<BlackMarketItemBaseContext.Parameters>();

            foreach (var item in ItemsByType(BlackMarketItemTypeId.ResourceBoostItems))
            {
                // Counts are read for every boost, even in states that do not filter on them,
                // because each entry carries its owned count.
                var count = user.BlackMarket.GetItemsCount(item);
                var add = GetResourceBoostIndex(item) >= 0;

                // Both state tests are ANDed onto the index check: buyable boosts also need a
                // price, and owned ones need a positive count.
                switch (state)
                {
                    case State.AllItems:
                        break;

                    case State.BuyableItems:
                        add &= item.HasPrice;
                        break;

                    case State.OwnItemsOnly:
                        add &= count > 0;
                        break;
                }

                if (add)
                {
                    // Only in OwnItemsOnly is the entry marked as an own item; in the other states
                    // it is not, even when count is positive.
                    list.Add(GetNewItem(item, state == State.OwnItemsOnly, count));
                }
            }

            // Orders by boost index ascending, then by duration descending. A 3600-second Money
            // boost comes before a 900-second Money boost, and both come before any Titanite
            // boost.
            list.Sort((i1, i2) =>
            {
                var res = GetResourceBoostIndex(i1.Item).CompareTo(GetResourceBoostIndex(i2.Item));

                return (res != 0) ?
                    res :
                    i2.Item.ResourcesBoostData.DurationSeconds.CompareTo(i1.Item.ResourcesBoostData.DurationSeconds);
            });

            return list;
        }

        /// <summary>
        /// Wraps a single item with its owned count and does no merging, so each call yields
        /// exactly one entry.
        /// </summary>
        public static BlackMarketItemBaseContext.Parameters GetNewItem(BlackMarketItem item, bool isOwnItem, int count)
        {
            return new BlackMarketItemBaseContext.Parameters(count)
            {
                IsOwnItem = isOwnItem,
                Item = item,
            };
        }

        /// <summary>
        /// Collects the items of the given types that pass filter into a SortedDictionary keyed by
        /// the rounded keySelector value. Items that share a key become one entry, and the result
        /// comes out in ascending key order. The dictionary is filled and the counts are read
        /// before returning; only the final Where is deferred, and it reads nothing from user.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetMergedItems(UserReadContext user, State state, Func<BlackMarketItem, bool> filter, Func<BlackMarketItem, bool> canUseFilter, Func<BlackMarketItem, double> keySelector, params BlackMarketItemTypeId[] types)
        {
            var dict =
                new SortedDictionary<int, BlackMarketItemBaseContext.Parameters>();

            for (int i = 0; i < types.Length; i++)
            {
                var type = types[i];

                foreach (var item in ItemsByType(type))
                {
                    // Keeps only items whose own type id matches the list they were taken from.
                    if (type == item.ItemTypeId && filter(item))
                    {
                        AddToDictionary(dict, keySelector(item), item, state, canUseFilter(item), user.BlackMarket.GetItemsCount(item));
                    }
                }
            }

            // An entry still has a null Item when none of its merged items passed canUseFilter,
            // and such entries are left out. In OwnItemsOnly, entries whose summed count is zero
            // are also left out.
            return dict.Values.Where(p => p.Item != null && (state != State.OwnItemsOnly || p.Count > 0));
        }

        private static void AddToDictionary(IDictionary<int, BlackMarketItemBaseContext.Parameters> dict, double key, BlackMarketItem item, State state, bool canUse, int count)
        {
            // Math.Round rounds half to even by default, so keys 1.5 and 2.5 both land on 2 and
            // 3.4 lands on 3. Distinct keys that round to the same integer are merged.
            var intKey = (int)Math.Round(key);

            BlackMarketItemBaseContext.Parameters parameters;

            // The first item for a key creates the entry, with 0 passed to the constructor before
            // counts are added. A later usable item replaces Item, so the last usable item in type
            // and catalog order is shown; an unusable item never overwrites an earlier one.
            if (!dict.TryGetValue(intKey, out parameters))
            {
                dict[intKey] = parameters = new BlackMarketItemBaseContext.Parameters(0)
                {
                    Item = canUse ? item : null,
                    IsOwnItem = state == State.OwnItemsOnly,
                };
            }
            else if (canUse)
            {
                parameters.Item = item;
            }

            // Owned counts add up across merged items: two 3600-second items owned 2 and 1 times
            // give Count 3. ItemId becomes the id of the last merged item with a nonzero count,
            // which can differ from Item.
            if (count > 0)
            {
                parameters.ItemId = item.Id;
                parameters.Count += count;
            }
        }

        #endregion

        #region Construction

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionItems(UserReadContext user, State state)
        {
            // Construction boosts are the BoostItems with a positive TimeSeconds, keyed by that
            // time so boosts of equal duration merge.
            Func<BlackMarketItem, double> selector = i => i.BoostData.TimeSeconds;

            return DefaultGetter(user, BlackMarketItemTypeId.BoostItems, state, i => i.BoostData.TimeSeconds > 0, null, selector);
        }

        #endregion Construction

        #region GemChest

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemChestItems(UserReadContext user, State state)
        {
            if (!Model.Base.AppModel.Settings.Features.Unit.GemsEnabled)
            {
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
            }

            // In BuyableItems the upper id bound is narrower than in the other states.
            var maxId = state == State.BuyableItems ? BlackMarketItemId.Gem2ChestsLvl3To5 : BlackMarketItemId.Gem2ChestsLvl3To5Bonus;

            // Gem chests are limited to ids from Gem2ChestsLvl1 up to maxId. In BuyableItems they
            // are keyed by gold price, so chests at the same price merge into one entry; in the
            // other states each id is its own entry.
            return GetMergedItems(user, 
                state,
                i => IsFit(i, maxId, BlackMarketItemId.Gem2ChestsLvl1),
                i => state != State.BuyableItems || i.HasPrice,
                i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id,
                BlackMarketItemTypeId.GemChestItems);
        }

        #endregion

        #region GemRemoval Slots or Gems

        /// <summary>
        /// Gives the merge key for gem removal. Slot activators all share key 0 while
        /// slotKeyEnabled is true, and gem removal items use GemLevelTo, so removers to the same
        /// level merge. Anything else, including null, gives -1, which the filter rejects.
        /// </summary>
        private static int GetGemRemovalIndex(BlackMarketItem item, bool slotKeyEnabled)
        {
            if (item == null)
            {
                return -1;
            }

            if (slotKeyEnabled && item.SlotActivatorData != null)
            {
                return 0;
            }

            return item.GemRemovalData != null ? item.GemRemovalData.GemLevelTo : -1;
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemRemovalItems(UserReadContext user, State state, bool slotKeyEnabed = true)
        {
            // With slotKeyEnabed false, slot activators drop out entirely, because both the filter
            // and the index then ignore SlotActivatorData.
            return GetMergedItems(user, state,
                        i => (slotKeyEnabed && i.SlotActivatorData != null || i.GemRemovalData != null) && GetGemRemovalIndex(i, slotKeyEnabed) >= 0,
                        i => state != State.BuyableItems || i.HasPrice,
                        i => GetGemRemovalIndex(i, slotKeyEnabed),
                        BlackMarketItemTypeId.SlotActivatorItems, BlackMarketItemTypeId.GemRemovalItems);
        }
        #endregion

        #region Teleport

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportItems(UserReadContext user, State state)
        {
            // Teleports are keyed by gold price when buying and by id otherwise. No filter or
            // usability test is passed, so DefaultGetter's defaults apply.
            Func<BlackMarketItem, double> keySelector = i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id;

            return DefaultGetter(user, BlackMarketItemTypeId.SectorTeleportItems, state, null, null, keySelector);
        }

        #endregion

        #region Mobile rally x2

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSendTroopsBoostItems(UserReadContext user, State state)
        {
            if (!Model.Base.AppModel.Settings.Features.MovementBoostsEnabled)
            {
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
            }

            // Movement boosts are the BoostItems with a positive speed-up coefficient, drawn from
            // the same type as the construction boosts.
            return GetMergedItems(user, 
                state,
                i => i.BoostData.SpeedUpCoeficient > 0,
                i => state != State.BuyableItems || i.HasPrice,
                i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id,
                BlackMarketItemTypeId.BoostItems);
        }

        #endregion

        #region Construction Blocks

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionBlocksItems(UserReadContext user, State state)
        {
            // When the user can buy no more construction blocks, the buy list is empty; the other
            // states still list the blocks.
            if (state == State.BuyableItems && StaticData.Current.GetAvailableForBuyingConstructionBlocksQuantity(user) == 0)
            {
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
            }

            Func<BlackMarketItem, double> keySelector = i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id;

            return DefaultGetter(user, BlackMarketItemTypeId.ConstructionPointItems, state, null, null, keySelector);
        }

        #endregion

        #region VIP Activators

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipItems(UserReadContext user, State state)
        {
            // With int.MaxValue as the level, a buyable activator passes only if its MaxLevel is
            // int.MaxValue.
            return GetVipActivators(user, int.MaxValue, state);
        }

        private static bool HaveAdditionalWorker(UserReadContext user)
        {
            return user.Workers.Workers.Any(worker => worker.IsTemporary());
        }

        /// <summary>
        /// In BuyableItems an activator is usable only if it has a price, both level bounds are set
        /// and myVipLevel lies between them inclusive. A level of 5 fits MinLevel 3 with MaxLevel
        /// 5, but not with MaxLevel 4. Entries are keyed by duration, so activators of equal length
        /// merge.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipActivators(UserReadContext user, int myVipLevel, State state)
        {
            return GetMergedItems(user, 
                state,
                i => true,
                i => state != State.BuyableItems ||
                     (i.HasPrice &&
                      i.VipActivatorData.MinLevel.HasValue && myVipLevel >= i.VipActivatorData.MinLevel.Value &&
                      i.VipActivatorData.MaxLevel.HasValue && myVipLevel <= i.VipActivatorData.MaxLevel.Value),
                i => i.VipActivatorData.DurationSeconds,
                BlackMarketItemTypeId.VipActivatorItems);
        }

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipPoints(UserReadContext user, State state)
        {
            // Keys by point amount, so packs with equal points merge.
            Func<BlackMarketItem, double> keySelector = i => i.VipPointsData.Points;

            return DefaultGetter(user, BlackMarketItemTypeId.VipPointItems, state, null, null, keySelector);
        }
        #endregion

        #region UpgradePack

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSpecialItems(UserReadContext user, State state)
        {
            // Passes a usability test of true, so in BuyableItems even unpriced upgrade packs
            // count as usable.
            return DefaultGetter(user,
                BlackMarketItemTypeId.UpgradePackItems,
                state,
                i => IsFit(i, BlackMarketItemId.ItemUpgradeTechnology2Pack500, BlackMarketItemId.ItemUpgradeBuildingPack1),
                i => true);
        }
        #endregion

        #region InventoryKeys

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetInventoryKeyItems(UserReadContext user, State state)
        {
            // Only ids from InventoryKeyUncommonTier1 through InventoryKeyEpicTier4 inclusive are
            // listed, in id order.
            return DefaultGetter(user, 
                BlackMarketItemTypeId.InventoryKeyItems, 
                state,
                i => IsFit(i, BlackMarketItemId.InventoryKeyEpicTier4, BlackMarketItemId.InventoryKeyUncommonTier1));
        }

        #endregion

        #region CancelUnit

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetCancelUnitItems(UserReadContext user, State state)
        {
            // Returns an empty sequence while the feature is off, whatever the state.
            return Model.Base.AppModel.Settings.Features.CancelUnitEnabled ?
                DefaultGetter(user, BlackMarketItemTypeId.CancelUnitItems, state) :
                Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
        }

        #endregion

        #region AutoHide

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadContext user, State state, ResourceTypeId? resType = null)
        {
            // Because && binds tighter than ||, every item is usable outside BuyableItems. In
            // BuyableItems an item needs a price and, when resType is given, a positive price in
            // that resource. Owned entries are keyed by effect duration so equal durations merge;
            // the other states key by id.
            return Model.Base.AppModel.Settings.Features.UnitAutoHideEnabled ?
                GetMergedItems(user,
                    state,
                    i => i.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker,
                    i => state != State.BuyableItems || i.HasPrice && (!resType.HasValue || i.OriginalPrice.FromType(resType.Value) > 0),
                    i => state == State.OwnItemsOnly ? i.EffectData.TimeSeconds : i.Id,
                    BlackMarketItemTypeId.EffectItems) :
                Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
        }

        #endregion
        #region Reset Daily

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResetDailyItems(UserReadContext user, State state, ResourceTypeId resType)
        {
            if (!Model.Base.AppModel.Settings.Features.ResetDailyEnabled || user.Quests.DailyQuestData == null)
            {
                return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
            }

            // Outside BuyableItems, items merge by their daily quest kind, so all resets of one
            // kind show as one entry with a summed count. When buying, each id stays separate.
            var keySelector = state != State.BuyableItems
                ? (Func<BlackMarketItem, double>)(i => (int)i.ResetDaily.DailyQuestKind)
                : i => i.Id;

            // A price is required in every state, not only when buying, and in BuyableItems the
            // price must also include resType.
            return GetMergedItems(user,
                state,
                i => i.HasPrice && (state != State.BuyableItems || i.OriginalPrice.FromType(resType) > 0),
                i => true,
                keySelector,
                BlackMarketItemTypeId.ResetDailyItems);
        }
        #endregion

        #region Additional locations

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAdditionalRaidLocationsItems(UserReadContext user, State state)
        {
            // When buying and the display check fails, this returns null rather than an empty
            // sequence, so callers must test for null before enumerating. The id range has the
            // same value at both ends, so at most one catalog id is listed.
            return state == State.BuyableItems && !BlackMarketItemHelper.ValidateAditionalLocationsItemDisplay(user)
                ? null
                : GetMergedItems(user,
                    state,
                    i => IsFit(i, BlackMarketItemId.AdditionalRaidLocation5A5D, BlackMarketItemId.AdditionalRaidLocation5A5D),
                    i => state != State.BuyableItems || i.HasPrice,
                    i => state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id,
                    BlackMarketItemTypeId.AdditionalRaidLocationsItems);
        }

        #endregion

        #region Resource Consumption

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConsumptionBoostItems(UserReadContext user, State state)
        {
            return Model.Base.AppModel.Settings.Features.NewResourceBoostsEnabled
                ? DefaultGetter(user, BlackMarketItemTypeId.ResourceConsumptionItems, state)
                : Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
        }
        #endregion

        #region Resource packs

        public static IEnumerable<BlackMarketItemBaseContext.Parameters> CreateResKitCollection(UserReadContext user, ResourceTypeId resTypeId)
        {
            // Keeps priced items with a nonempty price whose resources are of resTypeId, then
            // sorts the list in place.
            var actualSorted = ItemsByType(BlackMarketItemTypeId.ResourceItems)
                .Where(item => item.HasPrice && !item.OriginalPrice.IsEmpty() && item.ResourcesData.Resources.GetResourceTypeId() == resTypeId)
                .ToList();

            // Orders ascending by Uranium, then Titanite, then Money, then construction items,
            // with each tie passed on to the next field.
            actualSorted.Sort(delegate(BlackMarketItem left, BlackMarketItem right)
            {
                var leftRes = left.ResourcesData.Resources;
                var rightRes = right.ResourcesData.Resources;

                int result = leftRes.Uranium.CompareTo(rightRes.Uranium);

                if (result != 0)
                {
                    return result;
                }

                result = leftRes.Titanite.CompareTo(rightRes.Titanite);

                if (result != 0)
                {
                    return result;
                }

                result = leftRes.Money.CompareTo(rightRes.Money);

                return result != 0 ? result : leftRes.ConstructionItems.CompareTo(rightRes.ConstructionItems);
            });

            // Select is deferred, so GetItemsCount runs only when the caller enumerates, and user
            // must still be readable at that point. Every entry is marked as not owned.
            return actualSorted.Select(item => GetNewItem(item, false, user.BlackMarket.GetItemsCount(item)));
        }

        /// <summary>
        /// The filter needs the effect type to be in ids and the item to have a price, in every
        /// state. In BuyableItems it also needs a positive price in resType when one is given.
        /// Owned entries are keyed by Power, so items of equal power merge and items without a
        /// power share key 0.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetEffectItems(UserReadContext user, State state, ResourceTypeId? resType = null, params EffectTypeId[] ids)
        {
            return GetMergedItems(user,
                    state,
                    i => ids.Contains(i.EffectData.TypeId) && i.HasPrice && (state != State.BuyableItems || (!resType.HasValue || i.OriginalPrice.FromType(resType.Value) > 0)),
                    i => true,
                    i => state == State.OwnItemsOnly ? i.EffectData.Power ?? 0 : i.Id,
                    BlackMarketItemTypeId.EffectItems);
        }
        #endregion

        #region Improve power
        /// <summary>
        /// Collects the ids of the enabled power effects, which may be none, one or both. With both
        /// features off the array is empty, and GetEffectItems given that array matches no item.
        /// </summary>
        public static EffectTypeId[] GetIncreasePowerIds()
        {
            var res = new List<EffectTypeId>();

            if (Model.Base.AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
            {
                res.Add(EffectTypeId.UserAttackPowerBonus);
            }

            if (Model.Base.AppModel.Settings.Features.BlackMarket.EffectDefensePowerBonusEnabled)
            {
                res.Add(EffectTypeId.UserDefensePowerBonus);
            }

            return res.ToArray();
        }
        #endregion

        #region By own items flag

        /// <summary>
        /// The lists by a flag instead of a state: true gives the own items only, false all items.
        /// The inventory keys read the user this thread has open.
        /// </summary>
        private static State ToState(bool ownItemsOnly) { return ownItemsOnly ? State.OwnItemsOnly : State.AllItems; }

        /// <summary>
        /// GetMergedItems fills its dictionary and reads the counts before returning, so disposing
        /// user at the end of the using block comes after those reads.
        /// </summary>
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetInventoryKeyItems(bool ownItemsOnly) { using (var user = ReadUserOrUseCurrent()) return GetInventoryKeyItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemRemovalItems(UserReadContext user, bool ownItemsOnly, bool slotKeyEnabed = true) { return GetGemRemovalItems(user, ToState(ownItemsOnly), slotKeyEnabed); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemChestItems(UserReadContext user, bool ownItemsOnly) { return GetGemChestItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipActivators(UserReadContext user, int myVipLevel, bool ownItemsOnly) { return GetVipActivators(user, myVipLevel, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipPoints(UserReadContext user, bool ownItemsOnly) { return GetVipPoints(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionBlocksItems(UserReadContext user, bool ownItemsOnly) { return GetConstructionBlocksItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipItems(UserReadContext user, bool ownItemsOnly) { return GetVipItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionItems(UserReadContext user, bool ownItemsOnly) { return GetConstructionItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSendTroopsBoostItems(UserReadContext user, bool ownItemsOnly) { return GetSendTroopsBoostItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceAccelerationItems(UserReadContext user, bool ownItemsOnly) { return GetResourceAccelerationItems(user, ToState(ownItemsOnly)); }
        public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportItems(UserReadContext user, bool ownItemsOnly) { return GetTeleportItems(user, ToState(ownItemsOnly)); }
        #endregion

        /// <summary>
        /// Supplies defaults for the optional parts. A missing filter accepts every item, a missing
        /// usability test requires a price only in BuyableItems, and a missing key selector keys by
        /// id, so each item stays its own entry.
        /// </summary>
        private static IEnumerable<BlackMarketItemBaseContext.Parameters> DefaultGetter(UserReadContext user,
            BlackMarketItemTypeId type,
            State state,
            Func<BlackMarketItem, bool> filter = null,
            Func<BlackMarketItem, bool> canUseFilter = null,
            Func<BlackMarketItem, double> keySelector = null)
        {
            return GetMergedItems(user,
                    state,
                    i => filter == null || filter(i),
                    i => canUseFilter != null ? canUseFilter(i) : state != State.BuyableItems || i.HasPrice,
                    i => keySelector != null ? keySelector(i) : i.Id,
                    type);
        }

        /// <summary>
        /// Checks that the item's numeric id lies between minId and maxId inclusive, and fails for
        /// a null item. The upper bound comes first in the parameter list.
        /// </summary>
        private static bool IsFit(BlackMarketItem item, BlackMarketItemId maxId, BlackMarketItemId minId)
        {
            return
                item != null
                &&
                (int)item.Id >= (int)minId
                &&
                (int)item.Id <= (int)maxId;
        }
    }
}
