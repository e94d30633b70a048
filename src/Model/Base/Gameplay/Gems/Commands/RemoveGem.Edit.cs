/*
 * Uses a removal item from the black market to take an active gem out of its slot and back into
 * the inventory. Validate checks four things in turn: the item's static type has removal data, the
 * user owns one, the gem is active, and the gem's level lies in the item's range. PreEdit saves
 * the old slot and LastItemId, moves the gem between lists, consumes the item and raises the
 * change event. Undo restores each of these.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
  public class RemoveGemCmd : UserEditCmd<RemoveGemCmd.Input, Void>
  {
    private int _oldSlotId;
    private SceneObject _gemToRemove;
    private UserBlackMarketItem _removedItem;
    private long _lastItemId;

    public RemoveGemCmd(long gemId, int itemId)
    {
      EventCategory = EventCategory.Gems;
      Init("RemoveGem", new Input { GemId = gemId, ItemId = itemId });
    }

    protected override void Validate(UserReadContext user, Input input)
    {
      // A wrong item type gives the same error whether the id is unknown or the item simply is not
      // a removal item.
      var item = StaticData.Current.BlackMarketData.GetType(input.ItemId);
      if (item == null || item.GemRemovalData == null)
      {
        throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Item type is not correct");
      }

      if (!user.BlackMarket.HasItems(input.ItemId))
      {
        throw new ClientLogicException(ErrorCode.Gem_ItemIsNotFound, "Item is not found");
      }

      _gemToRemove = user.Gem.GetActive(input.GemId);
      if (_gemToRemove == null)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");
      }

      int gemLevel = _gemToRemove.Level;
      // The range is inclusive at both ends. An item covering levels 1 to 3 accepts gems of levels
      // 1, 2 and 3 and refuses level 4.
      if (gemLevel < item.GemRemovalData.GemLevelFrom || gemLevel > item.GemRemovalData.GemLevelTo)
      {
        throw new ClientLogicException(ErrorCode.Gem_InappropriateItemForSuchGem, "Can not remove such gem using such item");
      }
    }

    protected override void PreEdit(UserEditContext user, Input input)
    {
      _lastItemId = user.BlackMarket.LastItemId;
      // The gem keeps its own GemInfo object, so the slot is saved here for Undo before it is
      // overwritten.
      _oldSlotId = _gemToRemove.GemInfo.SlotId;
      // The slot is set to -1 while the gem sits in the inventory.
      _gemToRemove.GemInfo.SlotId = -1;
      user.Gem.ActiveGems.Remove(_gemToRemove);
      user.Gem.Gems.Add(_gemToRemove);
      _removedItem = user.BlackMarket.RemoveItem(input.ItemId);
      user.Gem.OnChanged.Enqueue();
    }

    protected override bool Undo(UserEditContext user, Input input)
    {
      user.BlackMarket.LastItemId = _lastItemId;
      _gemToRemove.GemInfo.SlotId = _oldSlotId;
      user.Gem.ActiveGems.Add(_gemToRemove);
      user.Gem.Gems.Remove(_gemToRemove);
      user.BlackMarket.AddItem(_removedItem);
      user.Gem.OnChanged.Enqueue();
      return false;
    }

    public class Input
    {
      [Json.JsonAttribute("g")]
      public long GemId;

      [Json.JsonAttribute("i")]
      public int ItemId;
    }
  }
}
