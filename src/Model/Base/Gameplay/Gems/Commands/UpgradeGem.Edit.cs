/*
 * Merges GemsCountToUpgrade gems of the same type and level into one new gem a level higher.
 * Validate checks the id count, that the ids are distinct, that every gem is in the inventory and
 * that the gems match. It also checks that the gem is below max level and that the gem lab allows
 * the next level, and it caches the old gems. PreEdit builds the new gem locally, swapping it in
 * for the old ones. Edit then applies the gem list and price from the server output. Undo removes
 * the new gem and re-adds the cached old ones.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;

using Assets.Model.Base.Common.Collections;

namespace Assets.Model.Base.Gameplay.Gems.Commands
{
  using System.Linq;

  public class UpgradeGemCmd : UserEditCmd<UpgradeGemCmd.Input, UpgradeGemCmd.Output>
  {
    private SceneObject[] _oldGems;
    private SceneObject _newGem;

    public UpgradeGemCmd(params long[] gemIds)
    {
      EventCategory = EventCategory.Gems;
      Init("UpgradeGem", new Input { GemIds = gemIds });
    }

    protected override void Validate(UserReadContext user, Input input)
    {
      // Exactly two ids are required, so duplicates are caught later rather than here.
      if (input.GemIds == null || input.GemIds.Length != GemWrapperReadOnly.GemsCountToUpgrade)
      {
        throw new ClientLogicException(ErrorCode.Gem_IncorrectGemsCountForUpgrade, "Gems count to upgrade is incorrect");
      }

      if (!user.Gem.HasData || user.Gem.Gems == null || user.Gem.Gems.Count == 0)
      {
        throw new ClientLogicException(ErrorCode.Gem_UserDoesntHaveGems, "User doesn't have gems");
      }

      // Get searches only the inventory, so active gems cannot be merged.
      SceneObject firstGem = user.Gem.Get(input.GemIds[0]);
      if (firstGem == null)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");
      }

      SceneObjectType sceneObjectType = StaticData.GetObjectType(firstGem.TypeId);
      _oldGems = new SceneObject[input.GemIds.Length];
      _oldGems[0] = firstGem;
      // Levels are 1-based against LevelInfos. With five level infos, a level 5 gem is refused
      // because there is no sixth level to reach.
      if (firstGem.Level >= sceneObjectType.GemInfo.LevelInfos.Length)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemIsAlreadyOfMaxLevel, "Gem is already of max level");
      }

      // Starts at 1 because the first gem was fetched and checked above. Each later gem is
      // compared with it.
      for (int i = 1; i < input.GemIds.Length; i++)
      {
        SceneObject gem = user.Gem.Get(input.GemIds[i]);
        if (gem == null)
        {
          throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");
        }

        // The same id given more than once does not count as another gem.
        if (input.GemIds.Take(i).Contains(input.GemIds[i]))
        {
          throw new ClientLogicException(ErrorCode.Gem_IncorrectGemsCountForUpgrade, "Gems count to upgrade is incorrect");
        }

        // Type and construction level must both match the first gem, so every merged gem shares
        // both.
        if (gem.TypeId != firstGem.TypeId || gem.ConstructionInfo.Level != firstGem.ConstructionInfo.Level)
        {
          throw new ClientLogicException(ErrorCode.Gem_IncostintentGemsTypeOrLevel, "Gems to upgrade are of different types or levels");
        }

        _oldGems[i] = gem;
      }

      var gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);
      if (gemLab == null)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab is not appropriate level for crafting such gem");
      }

      var maxGemLabLevel = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level).GemCraftLevelLimit;
      // The resulting level, not the current one, is tested. With a lab cap of 3, two level 3 gems
      // are refused because they would produce level 4.
      if (maxGemLabLevel.HasValue && firstGem.Level + 1 > maxGemLabLevel.Value)
      {
        throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab is not appropriate level for crafting such gem");
      }
    }

    protected override void PreEdit(UserEditContext user, Input input)
    {
      // The new gem takes a fresh id from the user's counter, the old gems' type, and the old
      // construction level plus one.
      _newGem = new SceneObject
        {
          Id = user.Gem.IncrementNextObjectId(),
          TypeId = _oldGems[0].TypeId,
          GemInfo = new GemObjInfo(),
          ConstructionInfo = new ConstructionObjInfo { Level = _oldGems[0].ConstructionInfo.Level + 1 }
        };
      // Removes every inventory gem whose id appears in the input. Validate has made sure these
      // are exactly the cached old gems.
      user.Gem.Gems.RemoveAll(g => input.GemIds.Contains(g.Id));
      user.Gem.Gems.Add(_newGem); 
      user.Gem.OnChanged.Enqueue();
    }

    protected override void Edit(UserEditContext user, Input input, Output output)
    {
      // The server's gem list overrides the local guess made in PreEdit. A null price means no
      // resources are taken.
      user.Gem.UpdateGems(output.Gems);
      if (output.Price != null)
      {
        user.Resources.Substract(output.Price);
      }
    }

    protected override bool Undo(UserEditContext user, Input input)
    {
      user.Gem.Gems.Remove(_newGem);
      // The old gems go back at the end of the list in input order, not in their former positions.
      user.Gem.Gems.AddRange(_oldGems);
      user.Gem.OnChanged.Enqueue();
      return false;
    }

    public class Input
    {
      [Json.JsonAttribute("g")]
      public long[] GemIds;
    }

    public class Output
    {
      [Json.JsonAttribute("g")]
      public CachedList<SceneObject, long> Gems;

      [Json.JsonAttribute("p")]
      public Resources Price;
    }
  }
}
