/*
 * Command that activates one stored black-market item, or with ActivateAll every stored item of a
 * chest type, and can be reverted. Validate checks the input and sets _itemType. PreEdit then
 * snapshots LastItemId, activates the item once through the wrapper and removes the chosen items,
 * so it must run after Validate. Edit reconciles those local changes with the Output it receives:
 * it corrects which item was removed, sets the mining boost end time, and adds the chest gems.
 * Undo uses the state saved by PreEdit to put the items back and reverse the activation.
 */
using Json;
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;


namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands {
    /// <summary>
    /// These fields carry state from Validate and PreEdit into Edit and Undo.
    /// </summary>
    public class ActivateBlackMarketItemCmd : UserEditCmd<ActivateBlackMarketItemCmd.Input, ActivateBlackMarketItemCmd.Output> {
        private BlackMarketItem _itemType;
        private List<UserBlackMarketItem> _removedItems;
        private ItemUndoState _activationState;
        private long _lastItemId;

        /// <summary>
        /// A null itemId lets PreEdit remove the oldest non-expired item of the type.
        /// </summary>
        public ActivateBlackMarketItemCmd(int typeId) : this(null, typeId, false) { }
        public ActivateBlackMarketItemCmd(int typeId, bool activateAll) : this(null, typeId, activateAll) { }

        public ActivateBlackMarketItemCmd(long? itemId, int typeId, bool activateAll) {
            EventCategory = EventCategory.Shop;
            // Count is always sent as 1, and PreEdit also activates exactly once.
            Init("BlackMarket.ActivateItem", new Input {
                ItemId = itemId,
                TypeId = typeId,
                ActivateAll = activateAll,
                Count = 1
            });
        }

        protected override void Validate(UserReadContext user, Input input) {
            if (!user.BlackMarket.HasItems(input.TypeId)) {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "Threre is no item with such id");
            }
            _itemType = StaticData.Current.BlackMarketData.GetType(input.TypeId);
            if (_itemType == null) {
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Cannot find item type");
            }
            // ActivateAll is accepted only for types with ChestData.
            if (input.ActivateAll && _itemType.ChestData == null) {
                throw new System.NotSupportedException("ActivateAll supported only for gems");
            }

            if (input.ItemId != null) {
                // An explicit id must match both the type and the id of a bought item and must not
                // be expired; otherwise validation fails before any change is made.
                var item = user.BlackMarket.BoughtItems.FirstOrDefault(i => (int) i.TypeId == input.TypeId && i.Id == input.ItemId);
                if (item == null) {
                    throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "There is no item with such id");
                }
                if (user.BlackMarket.IsItemExpired(item, _itemType)) {
                    throw new ClientLogicException(ErrorCode.BlackMarket_CannotActivateBoughtItem, "Item is expired");
                }
            }
        }

        protected override void PreEdit(UserEditContext user, Input input) {
            // Saved so Undo can give back the ids that PreEdit's changes used up.
            _lastItemId = user.BlackMarket.LastItemId;
            _activationState = user.BlackMarket.ActivateItem(_itemType, 1);

            _removedItems = new List<UserBlackMarketItem>();

            if (input.ActivateAll == false) {
                var removedItem = input.ItemId != null ? user.BlackMarket.RemoveItem(input.ItemId.Value) : user.BlackMarket.RemoveItem(_itemType.Id);
                _removedItems.Add(removedItem);
            } else {
                // The matching items are gathered first and removed in a separate loop, so the
                // removals do not change BoughtItems while it is being iterated. The list also
                // lets Undo put them back.
                foreach (var item in user.BlackMarket.BoughtItems) {
                    if ((int) item.TypeId == input.TypeId) {
                        _removedItems.Add(item);
                    }
                }

                foreach (var removedItem in _removedItems) {
                    user.BlackMarket.RemoveItem(removedItem);
                }
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output) {
            // If the result names a different item than the one removed locally, the local one is
            // put back and the named one removed. Example: 12 removed locally, 9 in the result, so
            // 12 is re-added and 9 removed.
            if (output.ItemId != null && _removedItems.Count == 1 && input.ActivateAll == false) {
                var removedItem = _removedItems[0];
                if (removedItem.Id != output.ItemId.Value) {
                    user.BlackMarket.AddItem(removedItem);
                    user.BlackMarket.RemoveItem(output.ItemId.Value);
                }
            }


            if (_itemType.ResourcesBoostData != null) {
                var boostType = user.BlackMarket.GetBoostType(_itemType);
                var miningBoost = user.ConstructionData.GetMiningBoost(boostType);
                if (output.MininBoostActivationResult.Until != null) {
                    miningBoost.Until = output.MininBoostActivationResult.Until.Value;
                }
            }
            if (_itemType.ChestData != null) {
                // Chest gems come only from the result; PreEdit does not add them.
                user.Gem.Add(output.ChestActivationResult.Gems);
            }

            user.Workers.Update();
            user.Notifications.ItemActivated(_itemType, false);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Output output) {
            // Only raises the activation notification; no items, boosts or gems are changed here.
            user.Notifications.ItemActivated(_itemType, false);
        }

        protected override bool Undo(UserEditContext user, Input input) {
            // LastItemId is restored before the removed items are re-added. They are re-added with
            // their original ids.
            user.BlackMarket.LastItemId = _lastItemId;
            foreach (var removedItem in _removedItems) {
                user.BlackMarket.AddItem(removedItem);
            }
            if (_activationState == null) {
                return false;
            }
            user.BlackMarket.UndoActivate(_activationState, 1);
            // Returns false when nothing was activated. Otherwise it returns true only if the
            // reverted reward had reported a level-up.
            return _activationState.RewardState != null && _activationState.RewardState.LevelUp;
        }

        /// <summary>
        /// The short Json keys are the field names in the serialized form, so changing a key
        /// changes the data sent and read.
        /// </summary>
        public class Input {
            [JsonAttribute("d")]
            public long? ItemId;
            [JsonAttribute("i")]
            public int TypeId;
            [JsonAttribute("l")]
            public bool ActivateAll;
            [JsonAttribute("c")]
            public int? Count;
        }

        public class Output {
            [JsonAttribute("d")]
            public long? ItemId;
            [JsonAttribute("b")]
            public MininBoostActivationResult MininBoostActivationResult;
            [JsonAttribute("c")]
            public ChestActivationResult ChestActivationResult;
            [JsonAttribute("f")]
            public UserPrize StaticBonusPackActivationResult;
        }

        public class ChestActivationResult {
            [JsonAttribute("g")]
            public List<Common.SceneObjects.SceneObject> Gems;
        }

        public class MininBoostActivationResult {
            [JsonAttribute("u")]
            public System.DateTime? Until;
        }
    }
}
