/*
 * Moves an item from a temporary storage slot into a permanent storage slot. The base class
 * applies and reverts the move. Validate runs the base checks first, then checks the target slot
 * and the item. The target slot must exist, be unlocked and have a definition. The item must exist
 * and not be past its storage time. It must currently be in a TempStorage slot. The target must be
 * a Storage slot that is empty and allows the item's group.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    public class MoveInventoryItemToStorageSlotCmd : MoveInventoryItemSlotCmd
    {
        public MoveInventoryItemToStorageSlotCmd(long inventoryItemId, int targetInventorySlotId)
        {
            Init("MoveInventoryItemToStorageSlot", new Input
            {
                InventoryItemId = inventoryItemId, TargetInventorySlotId = targetInventorySlotId
            });
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            base.Validate(user, input);

            InventorySlotInfo slotDef = StaticData.Current.InventoryData.GetSlot(input.TargetInventorySlotId);
            UserInventorySlot slot = user.Inventory.GetSlot(input.TargetInventorySlotId);

            if (slot == null)
            {
                throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindSlot, "Slot does not exist");
            }

            InventoryItem = user.Inventory.GetInventoryItem(input.InventoryItemId);
            if (InventoryItem == null)
            {
                throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Could not find item in user's inventory");
            }

            if (slot.Locked)
            {
                throw new ClientLogicException(ErrorCode.Inventory_SlotIsLocked, "Slot is locked");
            }
            // The definition is checked after the lock check, so for a locked slot the locked
            // error is reported first.
            if (slotDef == null)
            {
                throw new ClientLogicException("Static data does not contain given inventorySlot");
            }

            TimeSpan storageTime = AppModel.Settings.Features.Inventory.StorageTime;
            // The item expires StorageTime after IssueTime, compared with UtcNow. With a 24-hour
            // storage time and an issue time of 12:00, it is rejected after 12:00 the next day.
            // Exactly at the limit it is still allowed.
            if (InventoryItem.InventoryItemInfo.IssueTime.Add(storageTime) < DateTime.UtcNow)
            {
                throw new ClientLogicException(ErrorCode.Inventory_ItemExpired, "Item has expired");
            }

            // The null check short-circuits, so .Value is read only when the item has a slot. An
            // item with no slot counts as not in temp storage.
            if (InventoryItem.InventoryItemInfo.SlotId == null || StaticData.Current.InventoryData.GetSlot(InventoryItem.InventoryItemInfo.SlotId.Value).Kind != InventorySlotKind.TempStorage)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InvalidSlotKind, "Item is not in temp storage slot");
            }

            if (slotDef.Kind != InventorySlotKind.Storage)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InvalidSlotKind, "Cannot move to non-storage slot");
            }

            if (user.Inventory.Items.Any(kvp => kvp.InventoryItemInfo.SlotId == input.TargetInventorySlotId))
            {
                throw new ClientLogicException(ErrorCode.Inventory_SlotIsOccupied, "Slot is occupied by another item");
            }

            // As in the active-slot move, a null group list allows any group.
            if (slotDef.InventoryItemGroups != null && !slotDef.InventoryItemGroups.Contains((int)InventoryItem.Type.InventoryItemInfo.Group))
            {
                throw new ClientLogicException(ErrorCode.Inventory_InvalidSlotKind, "Invalid slot group");
            }
        }
    }
}
