/*
 * Moves a gem from the user's inventory into an active slot. Validate finds the gem and rejects a
 * full slot set, a taken slot, a second active gem of the same type, and a missing or too low gem
 * lab. It keeps the gem in a field that PreEdit and Undo depend on. PreEdit saves the gem's old
 * GemInfo, gives it a new one carrying the slot id and calls Activate. Undo puts the saved info
 * back and calls Deactivate, and Edit only sends the activation notification.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer;

using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
  using System.Linq;

  public class ActivateGemCmd : UserEditCmd<ActivateGemCmd.Input, Void>
  {
    private SceneObject _gemToActivate;
    private GemObjInfo _gemObjInfo;

    public ActivateGemCmd(long gemId, int slotId)
    {
      EventCategory = EventCategory.Gems;
      Init("ActivateGem", new Input { GemId = gemId, SlotId = slotId });
    }

    protected override void Validate(UserReadContext user, Input input)
    {
      if (user.Gem.Gems != null)
      {
        // Set here and read by PreEdit and Undo, so Validate must run before either of them.
        _gemToActivate = user.Gem.Gems.Get(input.GemId);

        if (_gemToActivate == null)
        {
          throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Gem is not found");
        }
      }

      if (user.Gem.ActiveGems != null)
      {
        // Capacity is the smaller of the fixed limit of 3 and the user's own count when that is
        // set. For example, with ActiveGemsCount 2 and two gems already active, activation is
        // refused even though the fixed limit is not reached.
        if (user.Gem.ActiveGems.Count >= GemWrapperReadOnly.ActiveGemsCountLimit || (user.Gem.ActiveGemsCount != null && user.Gem.ActiveGems.Count >= user.Gem.ActiveGemsCount))
        {
          throw new ClientLogicException(ErrorCode.Gem_NoFreeGemSlots, "There is no free slot for active gems");
        }

        // Both the slot and the gem type must be free, so at most one gem of each type can be
        // active at a time.
        if (user.Gem.ActiveGems.Any(g => g.GemInfo.SlotId == input.SlotId) || user.Gem.ActiveGems.Any(g => g.TypeId == _gemToActivate.TypeId))
        {
          throw new ClientLogicException(ErrorCode.Gem_CannotSetGemIntoSlot, "Can not set gem to given slot");
        }
      }

      var gemLab = user.Sector.GetBuildingByType(Common.SceneObjectTypes.BuildingTypeId.BuildingIdGemsLab);
      if (gemLab == null)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab not found. Built it.");
      }

      // A null GemCraftLevelLimit means this lab level puts no cap on gem level. With a limit of
      // 3, a level 4 gem is refused.
      var maxGemLabLevel = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level).GemCraftLevelLimit;
      if (maxGemLabLevel.HasValue && _gemToActivate.Level > maxGemLabLevel.Value)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab is not appropriate level for crafting such gem");
      }
    }

    protected override void PreEdit(UserEditContext user, Input input)
    {
      // The old info object is kept aside because the next line replaces the object rather than
      // editing it, and Undo needs the original back.
      _gemObjInfo = _gemToActivate.GemInfo;
      _gemToActivate.GemInfo = new GemObjInfo { SlotId = input.SlotId };
      user.Gem.Activate(_gemToActivate);
    }

    protected override void Edit(UserEditContext user, Input input, Void output)
    {
      user.Notifications.GemActivated();
    }

    protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
    {
      // A full user refresh repeats only the notification step, because Edit changes no gem state.
      Edit(user, input, output);
    }

    protected override bool Undo(UserEditContext user, Input input)
    {
      _gemToActivate.GemInfo = _gemObjInfo;
      user.Gem.Deactivate(_gemToActivate);
      return false;
    }

    public class Input
    {
      [Json.JsonAttribute("g")]
      public long GemId;

      [Json.JsonAttribute("s")]
      public int SlotId;
    }
  }
}
