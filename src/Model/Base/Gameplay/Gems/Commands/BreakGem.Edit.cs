/*
 * Takes an active gem out of play for good, or returns it to the inventory when low-level
 * extraction is enabled and the gem's level is at or below the configured threshold. Validate
 * caches the active gem, and PreEdit and Undo both use it. Undo does not record whether the gem
 * went back to the inventory. It checks the same settings condition again to decide whether to
 * take it back out.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Network.GameServer;

using Assets.Model.Base.Gameplay.Common.SceneObjects;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
  public class BreakGemCmd : UserEditCmd<BreakGemCmd.Input, Void>
  {
    private SceneObject _gemToBreak;

    public BreakGemCmd(long gemId)
    {
      EventCategory = EventCategory.Gems;
      Init("BreakGem", new Input { GemId = gemId });
    }

    protected override void Validate(UserReadContext user, Input input)
    {
      // Only active gems are searched, so a gem that is still in the inventory cannot be broken.
      _gemToBreak = user.Gem.GetActive(input.GemId);

      if (_gemToBreak == null)
      {
        throw new ClientLogicException(ErrorCode.Gem_NoSuchActiveGem, "There is no such active gem");
      }
    }

    protected override void PreEdit(UserEditContext user, Input input)
    {
      user.Gem.ActiveGems.Remove(_gemToBreak);

      // With a threshold of 2, a level 2 gem returns to the inventory and a level 3 gem is
      // discarded.
      if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled && _gemToBreak.Level <= AppModel.Settings.Features.Unit.LowGemsExtractLevel)
      {
        user.Gem.Gems.Add(_gemToBreak);
      }

      user.Gem.OnChanged.Enqueue();
    }

    protected override bool Undo(UserEditContext user, Input input)
    {
      user.Gem.ActiveGems.Add(_gemToBreak);

      if (AppModel.Settings.Features.Unit.LowLevelGemsExtractEnabled && _gemToBreak.Level <= AppModel.Settings.Features.Unit.LowGemsExtractLevel)
      {
        user.Gem.Gems.Remove(_gemToBreak);
      }

      user.Gem.OnChanged.Enqueue();
      return false;
    }

    public class Input
    {
      [Json.JsonAttribute("i")]
      public long GemId;
    }
  }
}
