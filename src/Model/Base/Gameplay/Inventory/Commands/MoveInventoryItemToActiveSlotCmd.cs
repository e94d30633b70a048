/*
 * Moves an inventory item into an active slot. The base class applies the move and reverts it.
 * Validate runs the base checks, then checks in turn the slot, the item and its state. The slot
 * must exist, have a definition and be unlocked. The item must not be sealed or under
 * construction. The slot must be Active and empty, and it must allow the item's group. The user's
 * level must be high enough. The order matters only for which error is reported first, except that
 * the null checks must come before the fields they guard are read.
 */
using System.Linq;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    public class MoveInventoryItemToActiveSlotCmd : MoveInventoryItemSlotCmd
    {
        public MoveInventoryItemToActiveSlotCmd(long inventoryItemId, int targetInventorySlotId)
        {
            Init("MoveInventoryItemToActiveSlot", new Input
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

            InventoryItem = user.Inventory.GetInventoryItem(input.InventoryItemId);
            if (InventoryItem == null)
            {
                throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Could not find item in user's inventory");
            }

            // Both info objects are checked here because the Sealed and ConstructionStartTime
            // checks below read through them.
            if (InventoryItem.InventoryItemInfo == null || InventoryItem.ConstructionInfo == null)
            {
                throw new ClientLogicException("Inventory item state in invalid!");
            }

            if (slot.Locked)
            {
                throw new ClientLogicException(ErrorCode.Inventory_SlotIsLocked, "Slot is locked");
            }

            if (InventoryItem.InventoryItemInfo.Sealed)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsSealed, "Item is sealed");
            }

            if (slotDef.Kind != InventorySlotKind.Active)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InvalidSlotKind, "Cannot move to non-active slot");
            }

            // A start time that is not null means construction is still in progress, so the item
            // cannot be placed yet.
            if (InventoryItem.ConstructionInfo.ConstructionStartTime != null)
            {
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Item is in progress");
            }

            if (user.Inventory.Items.Any(kvp => kvp.InventoryItemInfo.SlotId == input.TargetInventorySlotId))
            {
                throw new ClientLogicException(ErrorCode.Inventory_SlotIsOccupied, "Slot is occupied by another item");
            }

            // A slot with no group list takes any group. Otherwise the group from the item's type
            // must be in the list.
            if (slotDef.InventoryItemGroups != null && !slotDef.InventoryItemGroups.Contains(InventoryItem.Type.InventoryItemInfo.Group))
            {
                throw new ClientLogicException(ErrorCode.Inventory_InvalidSlotKind, "Invalid slot group");
            }

            // The check is strictly greater-than: if MinUserLevel is 10, a level-9 user is
            // rejected and a level-10 user is allowed.
            if (InventoryItem.InventoryItemInfo.MinUserLevel > user.Experience.Level)
            {
                throw new ClientLogicException(ErrorCode.Inventory_UserLevelTooLow, "User's level is too low");
            }
        }
    }
}
