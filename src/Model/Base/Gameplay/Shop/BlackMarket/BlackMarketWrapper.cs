/*
 * Tracks a user's black-market inventory on top of the read-only base: stored items keyed by a
 * generated id, pack-item counters, purchase counters, bought resource-kit ids, and a cache of
 * per-type counts. Most mutators first call InitializeIfNeeded, so the backing data may be absent
 * until the first write, and getters that read it directly fall back to 0. Item activation goes to
 * the Appliers: the first one whose IsApplicable accepts the item applies it, and the returned
 * undo state is handed back later to UndoActivate. Adding or removing stored items keeps CountById
 * in step through IncItemsCount/DecItemsCount, which the constructor rebuilds from BoughtItems via
 * UpdateCachedData.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket {
    public class BlackMarketWrapper : BlackMarketWrapperReadOnly {
        /// <summary>
        /// The per-type count cache is rebuilt as soon as the base has bound the user, so counts
        /// match the stored items from the start.
        /// </summary>
        public BlackMarketWrapper(User user, UserWrapper wrapper) : base(user, wrapper) {
            UpdateCachedData();
        }

        public new long LastItemId {
            get { return base.LastItemId; }
            set {
                // The setter may be the first write to a fresh user, so the data object is created
                // before the value is assigned to it.
                InitializeIfNeeded();
                GameData.BlackMarketData.LastItemId = value;
            }
        }

        /// <summary>
        /// Only the first applier that accepts the item applies it, so the order of Appliers
        /// decides which one wins. Returns null when none accepts it, and UndoActivate then does
        /// nothing.
        /// </summary>
        public ItemUndoState ActivateItem(BlackMarketItem item, int count = 1) {
            InitializeIfNeeded();
            foreach (var applier in Appliers) {
                if (applier.IsApplicable(item)) {
                    return applier.Apply(item, count);
                }
            }
            return null;
        }

        /// <summary>
        /// A null state means nothing was activated, so there is nothing to undo. Every applier
        /// that accepts state.Item gets its Undo call, not just the first.
        /// </summary>
        public void UndoActivate(ItemUndoState state, int count = 1) {
            if (state == null) {
                return;
            }
            InitializeIfNeeded();
            foreach (var applier in Appliers) {
                if (applier.IsApplicable(state.Item)) {
                    applier.Undo(state, count);
                }
            }
        }

        public BoostTypeId GetBoostType(BlackMarketItem item) {
            int percentage;
            return GetBoostType(item, out percentage);
        }

        /// <summary>
        /// Picks the boost from the first positive resource, checked in the order Titanite,
        /// Uranium, Money, and returns that value cast to int as the percentage. Example: Titanite
        /// 0, Uranium 20, Money 10 gives ResourcesUranium with percentage 20. Throws
        /// ArgumentException when the item has no boost data or no resource is positive.
        /// </summary>
        public BoostTypeId GetBoostType(BlackMarketItem item, out int percentage) {
            if (item.ResourcesBoostData == null) {
                throw new ArgumentException();
            }
            var resources = item.ResourcesBoostData.Resources; 
            BoostTypeId boostType;
            if(resources.Titanite - 0 > 0) {
                boostType = BoostTypeId.ResourcesTitanite;
                percentage = (int) resources.Titanite;
            } else if (resources.Uranium - 0 > 0) {
                boostType = BoostTypeId.ResourcesUranium;
                percentage = (int) resources.Uranium;
            }
            else if (resources.Money - 0 > 0) {
                boostType = BoostTypeId.ResourcesMoney;
                percentage = (int)resources.Money;
            }
            else { 
                throw new ArgumentException();
            }
            return boostType;
        }

        public int StrategyTroopsPurchasesCount {
            // Reads fall back to 0 while the data is absent, so reading never creates it, while
            // the setter below does.
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.StrategyTroopsPurchasesCount : 0; }
            set {
                InitializeIfNeeded();
                GameData.BlackMarketData.StrategyTroopsPurchasesCount = value;
            }
        }

        public int TroopsPurchasesCount {
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.TroopsPurchasesCount : 0; }
            set {
                InitializeIfNeeded();
                GameData.BlackMarketData.TroopsPurchasesCount = value;
            }
        }

        public int DrawingsPurchasesCount {
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.DrawingsPurchasesCount : 0; }
            set {
                InitializeIfNeeded();
                GameData.BlackMarketData.DrawingsPurchasesCount = value;
            }
        }

        /// <summary>
        /// Each copy goes through AddItem(typeId) with isBought true and gets its own new id. A
        /// count of 0 or less adds nothing.
        /// </summary>
        public void AddItems(int typeId, int count) {
            for (int i = 0; i < count; i++) {
                AddItem(typeId);
            }
        }

        public UserBlackMarketItem AddItem(BlackMarketItem item) {
            // The static item's Id doubles as the type id of the stored item.
            return AddItem(item.Id);
        }

        public UserBlackMarketItem AddItem(int typeId, bool isBought = true) {
            InitializeIfNeeded();
            var buyData = GameData.BlackMarketData;
            // Pre-increment, so ids start at 1 when LastItemId is 0 and each new item takes the
            // next number. Restoring a lower LastItemId brings those numbers back into use.
            long itemId = ++buyData.LastItemId;
            var buyItem = new UserBlackMarketItem(itemId, typeId, isBought);
            AddItem(buyItem);
            return buyItem;
        }

        /// <summary>
        /// Pack types are not stored as items. Their static ItemCount is added to the counter for
        /// the pack type instead, and CountById is left alone. Any other item goes into the
        /// dictionary by Id, where Dictionary.Add throws if that Id is already present.
        /// </summary>
        public void AddItem(UserBlackMarketItem item) {
            InitializeIfNeeded();
            ItemsChanged.Enqueue();
            var userData = GameData.BlackMarketData;
            BlackMarketItem staticItem = StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
            if (staticItem.PackData == null) {
                userData.BlackMarketItemsById.Add(item.Id, item);
                IncItemsCount((int)item.TypeId);
            }
            else {
                int packTypeId = (int) staticItem.PackData.Type;
                int itemCount = staticItem.PackData.ItemCount;
                if (userData.CountByBlackMarketPackType == null) {
                    userData.CountByBlackMarketPackType = new Dictionary<int, int>();
                }
                if (userData.CountByBlackMarketPackType.ContainsKey(packTypeId)) {
                    // Example: a pack type with 2 already counted and ItemCount 5 ends at 7.
                    userData.CountByBlackMarketPackType[packTypeId] += itemCount;
                } else {
                    userData.CountByBlackMarketPackType.Add(packTypeId, itemCount);
                }
            }
        }

        public void RemoveItem(UserBlackMarketItem item) {
            InitializeIfNeeded();
            GameData.BlackMarketData.BlackMarketItemsById.Remove(item.Id);
            DecItemsCount((int)item.TypeId);
            ItemsChanged.Enqueue();
        }

        /// <summary>
        /// Returns null and changes nothing when the id is absent; otherwise returns the removed
        /// item.
        /// </summary>
        public UserBlackMarketItem RemoveItem(long itemId) {
            InitializeIfNeeded();
            var items = GameData.BlackMarketData.BlackMarketItemsById;
            UserBlackMarketItem item;
            if (items.TryGetValue(itemId, out item)) {
                items.Remove(itemId);
                DecItemsCount((int)item.TypeId);
                ItemsChanged.Enqueue();
            }
            return item;
        }

        public void RemoveItems(int typeId, int count) {
            for (int i = 0; i < count; i++) {
                RemoveItem(typeId);
            }
        }

        /// <summary>
        /// Removes the non-expired item of this type with the earliest TimeAdded. On equal times a
        /// not-bought item is taken before a bought one. Example: items added at t=5 (bought) and
        /// t=5 (not bought) plus t=8 gives the not-bought t=5 item. Throws ArgumentException for an
        /// unknown type, and InvalidOperationException when no usable item exists.
        /// </summary>
        public UserBlackMarketItem RemoveItem(int typeId) {
            InitializeIfNeeded();
            var staticItemInfo = StaticData.Current.BlackMarketData.GetType(typeId);
            if (staticItemInfo == null) {
                throw new ArgumentException("Invalid BlackMarketType id: " + typeId, "typeId");
            }
            var items = GameData.BlackMarketData.BlackMarketItemsById.Values;
            UserBlackMarketItem firstItem = null;
            foreach (var item in items) {
                if ((int) item.TypeId != typeId) {
                    continue;
                }
                if (IsItemExpired(item, staticItemInfo)) {
                    continue;
                }
                if (firstItem == null) {
                    firstItem = item;
                } else if (item.TimeAdded < firstItem.TimeAdded) {
                    firstItem = item;
                }
                else if (item.TimeAdded == firstItem.TimeAdded && item.IsBought == false && firstItem.IsBought) {
                    // we need to remove not bought first
                    firstItem = item;
                }
            }
            if (firstItem == null) {
                throw new InvalidOperationException("Removing item cannot be found or it is experied");
            }
            GameData.BlackMarketData.BlackMarketItemsById.Remove(firstItem.Id);
            DecItemsCount(typeId);
            ItemsChanged.Enqueue();
            return firstItem;
        }

        public List<UserBlackMarketItem> RemoveAllExpiredItems() {
            InitializeIfNeeded();
            var result = new List<UserBlackMarketItem>();
            // Expired items are collected first and removed in a second loop, because removing
            // from the dictionary while enumerating its Values would throw. Items whose type is
            // unknown to the static data are skipped.
            foreach (var item in GameData.BlackMarketData.BlackMarketItemsById.Values) {
                var itemData = StaticData.Current.BlackMarketData.GetType((int) item.TypeId);
                if (itemData == null) {
                    continue;
                }
                if (IsItemExpired(item, itemData)) {
                    result.Add(item);
                }
            }
            foreach (var removingItem in result) {
                GameData.BlackMarketData.BlackMarketItemsById.Remove(removingItem.Id);
                DecItemsCount((int) removingItem.TypeId);
            }
            return result;
        }

        /// <summary>
        /// Adds each pack type's count to the existing counter, or starts the counter at that
        /// count. A null map is a no-op.
        /// </summary>
        public void AddPackItems(Dictionary<int, int> packsItems) {
            if (packsItems == null) {
                return;
            }
            InitializeIfNeeded();
            var userData = GameData.BlackMarketData;
            foreach (var packItemInfo in packsItems) {
                var packTypeId = packItemInfo.Key;
                int count = packItemInfo.Value;
                if (userData.CountByBlackMarketPackType.ContainsKey(packTypeId)) {
                    userData.CountByBlackMarketPackType[packTypeId] += count;
                }
                else {
                    userData.CountByBlackMarketPackType.Add(packTypeId, count);
                }
            }
        }

        /// <summary>
        /// A null map counts as nothing to remove and succeeds. HasPackItems is checked before any
        /// counter changes, so either every requested count is subtracted or none is.
        /// </summary>
        public bool TryRemovePackItems(Dictionary<int, int> packsItems) {
            if (packsItems == null) {
                return true;
            }
            var userData = GameData.BlackMarketData;
            if (userData == null) {
                return false;
            }
            if (!HasPackItems(packsItems)) {
                return false;
            }
            foreach (var packItemInfo in packsItems) {
                var packTypeId = packItemInfo.Key;
                int count = packItemInfo.Value;
                userData.CountByBlackMarketPackType[packTypeId] -= count;
            }
            return true;
        }

        /// <summary>
        /// Only resource-kit items are recorded. The item id is appended once per purchase, so
        /// repeat purchases appear as repeat entries, and listeners are then notified that the kit
        /// limit changed.
        /// </summary>
        public void IncrementResourcePacksIfNeed(BlackMarketItem item) {
            if (item.ResourcesData == null) {
                return;
            }
            if (CommonData.BoughtResourceKitIds == null) {
                CommonData.BoughtResourceKitIds = new List<int>();
            }
            CommonData.BoughtResourceKitIds.Add(item.Id);

            ResourcePacksLimitChanged.Enqueue();
        }

        public void DecrementResourcePacksIfNeed(BlackMarketItem item) {
            if (item.ResourcesData == null) {
                return;
            }
            if (CommonData.BoughtResourceKitIds == null) {
                CommonData.BoughtResourceKitIds = new List<int>();
            }
            // List.Remove drops only the first matching id, so one call undoes one recorded
            // purchase.
            CommonData.BoughtResourceKitIds.Remove(item.Id);

            ResourcePacksLimitChanged.Enqueue();
        }

        public void IncrementPurchaseCount(int id, int count) {
            // The dictionary is created on first use and stored back, so later calls add to the
            // same counts.
            var countById = GameData.BlackMarketData.PurchaseCountById ?? (GameData.BlackMarketData.PurchaseCountById = new Dictionary<int, int>());
            if (countById.ContainsKey(id)) {
                countById[id] += count;
            } else {
                countById.Add(id, count);
            }
        }

        public void DecrementPurchaseCount(int id, int count) {
            int actualCount;
            var countById = GameData.BlackMarketData.PurchaseCountById;
            if (countById == null || !countById.TryGetValue(id, out actualCount)) {
                return;
            }
            // Clamped so the count never goes below zero. Example: 2 recorded and 5 requested
            // subtracts 2, leaving 0. An id that was never counted is left alone.
            var actualCountChange = Math.Min(actualCount, count);
            countById[id] -= actualCountChange;
        }

        /// <summary>
        /// CountById is cleared first, so an empty or null BoughtItems leaves every count at zero.
        /// </summary>
        public void UpdateCachedData() {
            CountById.Clear();
            if (BoughtItems == null || BoughtItems.Count == 0) {
                return;
            }
            foreach (var userItem in BoughtItems) {
                IncItemsCount((int)userItem.TypeId);
            }
        }

        /// <summary>
        /// Only types known to the static data and without a LifeTime are counted, so timed items
        /// never show up in CountById.
        /// </summary>
        private void IncItemsCount(int typeId) {
            var itemStatic = StaticData.Current.BlackMarketData.GetType(typeId);
            if (itemStatic == null) {
                return;
            }
            if (itemStatic.LifeTime != null) {
                return;
            }
            if (CountById.ContainsKey(typeId)) {
                CountById[typeId] += 1;
            }
            else {
                CountById.Add(typeId, 1);
            }
        }

        /// <summary>
        /// Uses the same filters as IncItemsCount, and a count never drops below zero.
        /// </summary>
        private void DecItemsCount(int typeId) {
            var itemStatic = StaticData.Current.BlackMarketData.GetType(typeId);
            if (itemStatic == null) {
                return;
            }
            if (itemStatic.LifeTime != null) {
                return;
            }

            if (CountById.ContainsKey(typeId) && CountById[typeId] > 0) {
                CountById[typeId] -= 1;
            }
        }

        /// <summary>
        /// Creates the data object and its item dictionary only when missing, leaving existing data
        /// untouched.
        /// </summary>
        private void InitializeIfNeeded() {
            if (GameData.BlackMarketData == null) {
                GameData.BlackMarketData = new UserBlackMarketData();
            }
            if (GameData.BlackMarketData.BlackMarketItemsById == null) {
                GameData.BlackMarketData.BlackMarketItemsById = new Dictionary<long, UserBlackMarketItem>();
            }
        }
    }
}
