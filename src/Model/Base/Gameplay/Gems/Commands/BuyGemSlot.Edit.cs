/*
 * Spends one SlotActivator black-market item to unlock a gem slot. Validate refuses when the slot
 * count is already at the fixed limit, when the slot is already unlocked, or when the user has no
 * activator item. PreEdit saves the black market's LastItemId, removes one item, adds the slot and
 * raises the change event. Undo reverses each step by hand.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
  public class BuyGemSlotCmd : UserEditCmd<BuyGemSlotCmd.Input, bool>
  {
    private UserBlackMarketItem _removedItem;
    private long _lastItemId;

    public BuyGemSlotCmd(int slotId)
    {
      EventCategory = EventCategory.Gems;
      Init("BuyGemSlot", new Input { SlotId = slotId });
    }

    protected override void Validate(UserReadContext user, Input input)
    {
      if (user.Gem.ActiveGemsCount != null)
      {
        // The wrapper falls back to a settings value when no count is stored. This check is
        // skipped only when that value is null as well.
        if (user.Gem.ActiveGemsCount.Value >= GemWrapperReadOnly.ActiveGemsCountLimit)
        {
          throw new ClientLogicException(ErrorCode.Gem_AllSlotsAreAlreadyActive, "All slots are already active");
        }
      }
      // This check throws with no error code, unlike the other failures in this command.
      if (user.Gem.ActivatedSlots != null && user.Gem.ActivatedSlots.Contains(input.SlotId))
      {
        throw new ClientLogicException("This slot already activated");
      }
      if (!user.BlackMarket.HasItems((int)BlackMarketItemId.SlotActivator))
      {
        throw new ClientLogicException(ErrorCode.Gem_UserDoesNotHaveItemForGemSlotActivation, "User has no item for gem slot activation");
      }
    }

    protected override void PreEdit(UserEditContext user, Input input)
    {
      // Captured before RemoveItem so that Undo can restore the value exactly as it was before the
      // purchase.
      _lastItemId = user.BlackMarket.LastItemId;
      _removedItem = user.BlackMarket.RemoveItem((int)BlackMarketItemId.SlotActivator);
      user.Gem.AddSlot(input.SlotId);
      user.Gem.OnChanged.Enqueue();
    }

    protected override bool Undo(UserEditContext user, Input input)
    {
      user.BlackMarket.LastItemId = _lastItemId;
      // Undo does not call a wrapper method that mirrors AddSlot. It lowers the count by one and
      // drops the slot id itself.
      if (user.Gem.ActiveGemsCount != null)
        user.Gem.ActiveGemsCount--;

      user.Gem.ActivatedSlots.Remove(input.SlotId);
      user.BlackMarket.AddItem(_removedItem);
      user.Gem.OnChanged.Enqueue();
      return false;
    }

    public class Input
    {
      [Json.JsonAttribute("i")]
      public int SlotId;
    }
  }
}
