/*
 * Buys one batch of inventory storage slots. The client applies the purchase at once and then
 * matches it to the server's reply. Validate must run first: it saves the last unlocked slot id
 * and the price in fields that PreEdit and Undo both use. It rejects the purchase if there is no
 * price or the user cannot pay. PreEdit takes the price and unlocks the next
 * PurchaseStorageSlotCount slots. Edit gives back any difference from the server's price, and Undo
 * puts the resources and locks back.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
    public class BuyInventoryStorageSlotsCmd: UserEditCmd<BuyInventoryStorageSlotsCmd.Output>
    {

        private int _prevLastUnlockedSlotIds;
        private Resources _price;

        public BuyInventoryStorageSlotsCmd()
        {
            Init("BuyInventoryStorageSlots");
        }

        protected override void Validate(UserReadContext user)
        {
            _prevLastUnlockedSlotIds = user.Inventory.LastUnlockedSlotId;
            
            _price = user.Inventory.GetLockedSlotsPrice();
            if (_price == null)
            {
                throw new ClientLogicException("Invalid slot data");
            }

            if (!user.Resources.IsEnough(_price))
            {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }
        }

        protected override void PreEdit(UserEditContext user)
        {
            user.Resources.Substract(_price);

            int slotCount = AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount;
            for (int i = 0; i < slotCount; i++)
            {
                // Pre-increment unlocks the slots that follow the current last one: with
                // LastUnlockedSlotId 8 and a count of 3, it unlocks 9, 10 and 11 and leaves the id
                // at 11.
                int selectedSlot = ++user.Inventory.LastUnlockedSlotId;
                UserInventorySlot slot = user.Inventory.GetSlot(selectedSlot);
                slot.Locked = false;
            }

            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Output output)
        {
            // Adds back the client price minus the server price: if the client charged 100 and the
            // server reports 80, the user gets 20 back.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }
        }

        protected override bool Undo(UserEditContext user)
        {
            // Refunds the full price that Validate computed and relocks the same range, starting
            // after the saved id, then restores that id.
            user.Resources.Add(_price);

            user.Inventory.LastUnlockedSlotId = _prevLastUnlockedSlotIds;
            int slotCount = AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount;
            int index = _prevLastUnlockedSlotIds;
            for (int i = 0; i < slotCount; i++)
            {
                int selectedSlot = ++index;
                UserInventorySlot slot = user.Inventory.GetSlot(selectedSlot);
                slot.Locked = true;
            }

            user.Inventory.OnInventoryChanged.Enqueue();

            return false;
        }
        
        public class Output
        {
            [Json("p")]
            public Resources Price;
        }
    }
}
