/*
 * Common base for the commands that move an inventory item between slots. The shared Validate only
 * checks that static inventory data exists and that the user has loaded inventory data. Each
 * subclass must assign InventoryItem in its own Validate. PreEdit saves the item's current SlotId,
 * writes the target slot id and raises OnInventoryChanged. Undo restores the saved slot id.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Void = Assets.Model.Base.Network.GameServer.Void;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    public abstract class MoveInventoryItemSlotCmd : UserEditCmd<MoveInventoryItemSlotCmd.Input, Void>
    {
        protected SceneObject InventoryItem;
        /// <summary>
        /// Nullable because an item may have no slot. Undo writes null back in that case.
        /// </summary>
        private int? _prevItemSlotId;

        protected override void Validate(UserReadContext user, Input input)
        {
            if (StaticData.Current.InventoryData == null)
            {
                throw new ClientLogicException("Static inventory data is not initialized!");
            }
            
            if (user.Inventory == null || !user.Inventory.HasData)
            {
                // Throws ArgumentException, not ClientLogicException, so handlers that catch only
                // ClientLogicException will not catch this case.
                throw new ArgumentException("User inventory data is empty");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            _prevItemSlotId = InventoryItem.InventoryItemInfo.SlotId;
            InventoryItem.InventoryItemInfo.SlotId = input.TargetInventorySlotId;

            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            InventoryItem.InventoryItemInfo.SlotId = _prevItemSlotId;
            user.Inventory.OnInventoryChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("i")]
            public long InventoryItemId;

            [Json("s")]
            public int TargetInventorySlotId;
        }
    }
}
