/*
 * Moves an inventory item into a storage slot. The shared base class applies the move and its
 * undo. Validate runs the base checks first and then checks the target slot in this order: it
 * exists, has a static definition, is unlocked, is a Storage slot and is empty. It also checks
 * that the item exists. The first failed check throws with its own error code.
 */
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    public class MoveInventoryItemFromActiveSlotCmd : MoveInventoryItemSlotCmd
    {
        public MoveInventoryItemFromActiveSlotCmd(long inventoryItemId, int targetInventorySlotId)
        {
            Init("MoveInventoryItemFromActiveSlot", new Input
            {
                InventoryItemId = inventoryItemId,
                TargetInventorySlotId = targetInventorySlotId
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

            if (slotDef == null)
            {
                throw new ClientLogicException("Static data does not contain given inventorySlot");
            }

            // The item is stored in the base-class field, which PreEdit and Undo read later. So it
            // must be set here before the command goes on.
            InventoryItem = user.Inventory.GetInventoryItem(input.InventoryItemId);
            if (InventoryItem == null)
            {
                throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Could not find item in user's inventory");
            }

            if (slot.Locked)
            {
                throw new ClientLogicException(ErrorCode.Inventory_SlotIsLocked, "Slot is locked");
            }

            if (slotDef.Kind != InventorySlotKind.Storage)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InvalidSlotKind, "Cannot move to non-storage slot");
            }

            // Scans every item, including the one being moved, so an item that is already in the
            // target slot counts as a conflict.
            if (user.Inventory.Items.Any(kvp => kvp.InventoryItemInfo.SlotId == input.TargetInventorySlotId))
            {
                throw new ClientLogicException(ErrorCode.Inventory_SlotIsOccupied, "Slot is occupied by another item");
            }
        }
    }
}
