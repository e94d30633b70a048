/*
 * Buys a black-market item type for the user, either adding it to the stash or activating it right
 * away. Validate looks up the item, works out the total price, reserves inventory slots for chest
 * items and enforces the purchase limit. PreEdit then applies the purchase locally, and Edit
 * reconciles it with the server's Output: the boost end time, chest gems and any price difference.
 * Undo reverses PreEdit using the fields that Validate and PreEdit filled in. Validate must
 * therefore run before PreEdit, and Undo is only correct after PreEdit has run on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using Json;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    public class BuyBlackMarketItemCmd : UserEditCmd<BuyBlackMarketItemCmd.Input,
        BuyBlackMarketItemCmd.Output>
    {
        // ReSharper disable ClassNeverInstantiated.Global
        public class Input
        {
            public Input() {}

            [Json("i")]
            public int TypeId;

            [Json("b")]
            public bool Activate;

            [Json("c")]
            public int Count;
        }

        public class Output
        {
            [Json("p")]
            public Resources Price;

            [Json("r")]
            public ActivateResult ActivateResult;
        }

        public class ActivateResult
        {
            [Json("b")]
            public MininBoostActivationResult MininBoostActivationResult;

            [Json("c")]
            public ChestActivationResult ChestActivationResult;
        }

        public class ChestActivationResult
        {
            [Json("g")]
            public List<SceneObject> Gems;
        }

        public class MininBoostActivationResult
        {
            [Json("u")]
            public DateTime? Until;
        }

        /// <summary>
        /// Per-purchase record for inventory-chest items, built in ValidateCompelxItem. It holds
        /// the reserved slots, the ids of items given in PreEdit, and the user's inventory counters
        /// from before the purchase so UndoComplexItemPurchase can restore them.
        /// </summary>
        private class InventoryChestInfo
        {
            /// <summary>
            /// Reserved slot ids, ItemsCount per chest, stored chest after chest. For example,
            /// Count 2 with ItemsCount 3 gives 6 ids, and the second chest uses indices 3 to 5.
            /// </summary>
            public readonly List<int> InventorySlotsIds = new List<int>();
            public readonly List<long> AddedIventoryItemsIds = new List<long>();
            public BlackMarketItem InventoryKey;
            public int ItemsCount;
            public int KeysCount;
            public int InventoryItemsCountToday;
            public int InventoryItemsCount;
            public long NextInventoryItemId;
            public DateTime LastGivenItemTime;
            public int ItemTier;
            public InventoryItemRareness ItemRareness;
        }
        // ReSharper restore ClassNeverInstantiated.Global

        private BlackMarketItem _item;
        /// <summary>
        /// Total price, the per-item price times Count. It is subtracted in PreEdit and added back
        /// in Undo.
        /// </summary>
        private Resources _price;
        /// <summary>
        /// Every UserBlackMarketItem added in PreEdit, whether plain items or chest keys, kept so
        /// Undo can remove them.
        /// </summary>
        private readonly List<UserBlackMarketItem> _addedItems; 
        /// <summary>
        /// Set only when a non-complex item is activated. While it is null, Undo returns false.
        /// </summary>
        private ItemUndoState _activationState;
        /// <summary>
        /// Saved before PreEdit adds anything so Undo can put the counter back.
        /// </summary>
        private long _lastItemId;
        /// <summary>
        /// Stays null unless the item is an inventory-chest item.
        /// </summary>
        private InventoryChestInfo _inventoryChest;

        public BuyBlackMarketItemCmd(int typeId, bool activate=false, int count = 1)
        {
            EventCategory = EventCategory.Shop;

            Init(
                "BlackMarket.BuyItem",
                new Input
                    {
                        TypeId = typeId,
                        Activate = activate,
                        Count = count
                    });
            _addedItems = new List<UserBlackMarketItem>();
        }

        // ReSharper disable ParameterTypeCanBeEnumerable.Local
        // ReSharper disable UnusedParameter.Local
        private void ValidateCompelxItem(UserReadContext user, BlackMarketItem item, int count)
        {
            // Only inventory-chest items get extra checks here. Other complex items pass through
            // unchanged.
            if (item.IsInventoryChestItem)
            {
                if (StaticData.Current.InventoryData == null)
                {
                    throw new ClientLogicException("Functionality is disabled for current application!");
                }

                _inventoryChest = new InventoryChestInfo();

                var keyData = item.InventoryKeyData;
                var itemData = item.InventoryItemData;

                _inventoryChest.ItemTier = itemData.RequiredTechnology;
                _inventoryChest.ItemRareness = itemData.Rareness;
                _inventoryChest.ItemsCount = itemData.Count;
                _inventoryChest.KeysCount = keyData.Count;
                // The key is looked up by the key data's tier and rareness, not by the chest
                // item's.
                _inventoryChest.InventoryKey = StaticData.Current.BlackMarketData.InventoryKeyByTierAndRareness[
                    keyData.RequiredTechnology][keyData.Rareness];
                // The counters are copied before any change so an undo can restore them exactly.
                _inventoryChest.InventoryItemsCount = user.Inventory.InventoryItemsCount;
                _inventoryChest.InventoryItemsCountToday = user.Inventory.InventoryItemsCountToday;
                _inventoryChest.LastGivenItemTime = user.Inventory.LastGivenItemTime;
                _inventoryChest.NextInventoryItemId = user.Inventory.NextInventoryItemId;

                if (_inventoryChest.InventoryKey == null)
                {
                    throw new ClientLogicException("Inventory key with appropriate tier and rareness is not found!");
                }

                // Reserves Count * ItemsCount distinct slots. Passing the ids reserved so far to
                // GetNextUnlockedStorageSlotExcept stops the same slot being handed out twice. One
                // missing slot fails the whole purchase before any resources are touched.
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < _inventoryChest.ItemsCount; j++)
                    {
                        UserInventorySlot inventorySlot = user.Inventory.GetNextUnlockedStorageSlotExcept(_inventoryChest.InventorySlotsIds);
                        if (inventorySlot == null)
                        {
                            throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindSlot, "No available storage slots for inventory item");
                        }

                        _inventoryChest.InventorySlotsIds.Add(inventorySlot.Id);
                    }
                }
            }
        }
        // ReSharper restore UnusedParameter.Local
        // ReSharper restore ParameterTypeCanBeEnumerable.Local

        protected override void Validate(UserReadContext user, Input input)
        {
            _item = StaticData.Current.BlackMarketData.GetType(input.TypeId);

            if (_item == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");

            // Per-item price times Count. For example, a price P with Count 3 gives 3P.
            _price = user.Shop.GetBlackMarketItemPrice(_item) * input.Count;

            if (_item.IsComplex)
            {
                // Runs after _price is set and fills _inventoryChest, which PreEdit relies on.
                ValidateCompelxItem(user, _item, input.Count);
            }

            // Activating more than one item is allowed only for items with construction points
            // data. For example, Activate with Count 2 on an item without ConstructionPointsData
            // throws.
            if (input.Activate && _item.ConstructionPointsData == null && input.Count != 1)
                throw new ClientLogicException("Cannot activate more than 1 item of non-construction data");

            EnsurePurchaseLimit(user, _item, input.Count);
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Must be read before any item is added so Undo restores the earlier value.
            _lastItemId = user.BlackMarket.LastItemId;
            // The price is deducted up front, and Edit gives back any difference once the server
            // price is known.
            user.Resources.Substract(_price);
            user.BlackMarket.IncrementResourcePacksIfNeed(_item);
            user.BlackMarket.IncrementPurchaseCount(input.TypeId, input.Count);

            // Exactly one path runs. Complex items go through ProcessComplexItemPurchase even when
            // Activate is set; otherwise the item is activated, or Count separate items are added.
            if (_item.IsComplex)
            {
                ProcessComplexItemPurchase(user, _item, input.Count);
            }
            else if (input.Activate)
            {
                _activationState = user.BlackMarket.ActivateItem(_item, input.Count);
            }
            else
            {
                for (int i = 0; i < input.Count; i++)
                {
                    _addedItems.Add(user.BlackMarket.AddItem(_item));
                }
            }

            // Refreshed after all resource and item changes.
            user.Buying.Update();
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // Copies the boost end time sent by the server onto the boost that matches this item.
            if (input.Activate && _item.ResourcesBoostData != null)
            {
                BoostTypeId boostTypeId = user.BlackMarket.GetBoostType(_item);
                ResourceMiningBoost resourceMiningBoost = user.ConstructionData.GetMiningBoost(boostTypeId);
                if (output.ActivateResult.MininBoostActivationResult.Until == null)
                {
                    throw new ArgumentException("until time must be not null");
                }
                resourceMiningBoost.Until = output.ActivateResult.MininBoostActivationResult.Until.Value;
            }

            // Gems for an activated chest come only from the server result.
            if (input.Activate && _item.ChestData != null)
            {
                user.Gem.Add(output.ActivateResult.ChestActivationResult.Gems);
            }

            // Adds back the local price minus the server price. For example, local 100 and server
            // 80 adds 20.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            Notify(user, input);
        }

        /// <summary>
        /// On a full refresh only the notification is raised; no state is changed here.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output)
        {
            Notify(user, input);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Restores the counter saved in PreEdit.
            user.BlackMarket.LastItemId = _lastItemId;
            user.Resources.Add(_price);
            user.BlackMarket.DecrementResourcePacksIfNeed(_item);
            user.BlackMarket.DecrementPurchaseCount(input.TypeId, input.Count);

            if (_item.IsComplex)
            {
                UndoComplexItemPurchase(user, _item);
            }

            // The Activate flag picks the branch. Without activation, each item recorded in
            // _addedItems is removed.
            if (input.Activate)
            {
                user.BlackMarket.UndoActivate(_activationState, count: input.Count);
            }
            else
            {
                foreach (UserBlackMarketItem item in _addedItems)
                {
                    user.BlackMarket.RemoveItem(item);
                }
            }

            user.Buying.Update();

            // Returns true only when the undone activation had produced a level-up.
            return _activationState != null && _activationState.RewardState != null && _activationState.RewardState.LevelUp;
        }

        /// <summary>
        /// For each chest, adds KeysCount keys to the black market and gives ItemsCount inventory
        /// items into the slots reserved in Validate.
        /// </summary>
        private void ProcessComplexItemPurchase(UserEditContext user, BlackMarketItem item, int count)
        {
            if (item.IsInventoryChestItem)
            {
                int itemsCount = _inventoryChest.ItemsCount;
                int tier = _inventoryChest.ItemTier;
                InventoryItemRareness rareness = _inventoryChest.ItemRareness;

                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < _inventoryChest.KeysCount; j++)
                    {
                        _addedItems.Add(user.BlackMarket.AddItem(_inventoryChest.InventoryKey));
                    }

                    for (int j = 0; j < itemsCount; j++)
                    {
                        // Flat index into the reserved slots. For example, chest i=1 with
                        // itemsCount 3 and j=2 gives index 5.
                        int itemCombinedIndx = i * itemsCount + j;
                        int freeSlotId = _inventoryChest.InventorySlotsIds[itemCombinedIndx];
                        // The returned id is recorded so the undo can remove this exact item.
                        _inventoryChest.AddedIventoryItemsIds.Add(user.Inventory.GiveInventoryChestItem(tier, rareness, freeSlotId: freeSlotId));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the added keys, tries to remove each given inventory item, then restores the
        /// counters captured in Validate.
        /// </summary>
        private void UndoComplexItemPurchase(UserEditContext user, BlackMarketItem item)
        {
            if (item.IsInventoryChestItem)
            {
                foreach (UserBlackMarketItem addedItem in _addedItems)
                {
                    user.BlackMarket.RemoveItem(addedItem);
                }

                foreach (long inventoryItemId in _inventoryChest.AddedIventoryItemsIds)
                {
                    user.Inventory.TryRemoveInventoryItem(inventoryItemId);
                }

                user.Inventory.InventoryItemsCount = _inventoryChest.InventoryItemsCount;
                user.Inventory.InventoryItemsCountToday = _inventoryChest.InventoryItemsCountToday;
                user.Inventory.NextInventoryItemId = _inventoryChest.NextInventoryItemId;
                user.Inventory.LastGivenItemTime = _inventoryChest.LastGivenItemTime;
            }
        }

        /// <summary>
        /// Activation and plain purchase raise different notifications.
        /// </summary>
        private void Notify(UserEditContext user, Input input)
        {
            if (input.Activate)
            {
                user.Notifications.ItemActivated(_item, itemBuyed: true);
            }
            else
            {
                user.Notifications.BlackMarketItemBought(_item);
            }
        }

        private void EnsurePurchaseLimit(UserReadContext user, BlackMarketItem item, int count)
        {
            // A limit below 1 means the item has no purchase limit.
            if (item.PurchaseLimit < 1)
            {
                return;
            }

            int purchased = user.BlackMarket.GetPurchasedItemsCount(item.Id);
            // For example, limit 5 with 3 already purchased: count 3 gives 6 and throws, while
            // count 2 passes.
            if (purchased + count > item.PurchaseLimit)
            {
                throw new ClientLogicException(ErrorCode.BlackMarket_PurchaseLimitIsReached, "Purchase limit is reached");
            }
        }
    }
}
