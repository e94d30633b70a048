/*
 * Per-item view model for one inventory-chest offer in a special pack list. Set copies the name,
 * gold price, availability, key count and rarity, item count and an inventory type id from the
 * BlackMarketItem carried in State; SpecialPacksContext produces those states. An item that is
 * null or not an inventory chest leaves every property unchanged.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.TechInfo;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.BlackMarket {
    public class SpecialPackItemContext : SimpleContext, ISettableContext2<SpecialPackItemContext.State> {
        public readonly IntProperty ItemCount = new IntProperty();
        public readonly IntProperty ItemRareness = new IntProperty();
        public readonly IntProperty KeyCount = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty Price = new IntProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();

        private int _itemId;

        /// <summary>
        /// The early return keeps the previous values, so a reused context goes on showing its last
        /// accepted item.
        /// </summary>
        public void Set(UserReadContext user, State state) {
            if(state.Item == null || !state.Item.IsInventoryChestItem) return;

            _itemId = state.Item.Id;
            Name.Set(state.Item.Name);
            // The price is read for this user, and its GoldMoney part is truncated to int.
            Price.Set((int)state.Item.GetPrice(user).GoldMoney);
            IsAvailable.Set(state.IsAvailable);
            KeyCount.Set(state.Item.InventoryKeyData.Count);
            KeyRarity.Set((int)state.Item.InventoryKeyData.Rareness);
            ItemCount.Set(state.Item.InventoryItemData.Count);
            // The item's required technology id is cast to TechnologyTypeId, with false passed as
            // the helper's second argument.
            TypeId.Set(BlackMarketItemHelper.GetInventoryItemTypeId(
                    (TechnologyTypeId)state.Item.InventoryItemData.RequiredTechnology, false));
            ItemRareness.Set((int)TypeId + 1);
        }

        /// <summary>
        /// Counts storage slots that exist for the user, are unlocked and hold no item, and flags
        /// whether any storage slot is locked. Locked slots are skipped before the emptiness check,
        /// and slots the user lacks are ignored. A new user read is opened for each storage slot.
        /// </summary>
        private static void GetSlotsParams(out int emptyCount, out bool haveLockedSlots) {
            emptyCount = 0;
            haveLockedSlots = false;
            foreach(var s in StaticData.Current.InventoryData.InventorySlots) {
                if(s.Kind != InventorySlotKind.Storage) continue;
                using(var user = AppModel.ReadUser()) {

                    var slot = user.Inventory.GetSlot(s.Id);

                    if(slot == null) continue;

                    if(slot.Locked) {
                        haveLockedSlots = true;
                        continue;
                    }

                    if(user.Inventory.GetInventoryItemBySlotId(s.Id) == null) {
                        ++emptyCount;
                    }
                }
            }
        }

        /// <summary>
        /// Input for Set: the offer, and whether the parent technology has been built.
        /// </summary>
        public class State {
            public BlackMarketItem Item;
            public bool IsAvailable;
        }
    }
}
