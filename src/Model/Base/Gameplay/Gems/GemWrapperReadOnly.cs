/*
 * Gives a read-only view of the user's gem data and computes troop bonuses from the active gems.
 * Every accessor returns null or 0 when the user has no gem data. Each bonus method adds the
 * per-level bonus of every active gem whose type affects the given troop type and whose troop kind
 * matches. ActiveGemsCount uses the stored value only when gems are enabled, and otherwise falls
 * back to settings. The constants set the merge size and slot cap that the gem commands check
 * against.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

using Assets.Model.Base.Common.Collections;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Gems.Data;

namespace Assets.Model.Base.Gameplay.Gems
{
  using System.Collections.Generic;
  using System;

  public class GemWrapperReadOnly
  {
    public const int GemsCountToUpgrade = 2;

    /// <summary>
    /// This is the hard cap on active gems. Activation and slot purchase check it in addition to
    /// the user's own count.
    /// </summary>
    public const int ActiveGemsCountLimit = 3;

    public const int ChestWithGemsHighestLevel = 5;

    protected Users.Data.UserGameData GameData;

    public UserEvent OnChanged = new UserEvent("GemWrapper.OnChanged");

    public UserEvent<SceneObject> OnStateChanged = new UserEvent<SceneObject>("GemWrapper.OnStateChanged");

    protected GemWrapperReadOnly(User user)
    {
      GameData = user.GameData.MustBeUpdatable();
    }

    public bool HasData
    {
      get { return GameData.GemData != null; }
    }
    
    public CachedList<SceneObject, long> Gems
    {
      get
      {
        return HasData ? GameData.GemData.Gems : null;
      }
    }

    public List<SceneObject> ActiveGems
    {
      get
      {
        return HasData ? GameData.GemData.ActiveGems : null;
      }
    }

    public SceneObject Get(long id)
    {
      // Searches only the inventory list. GetActive covers active gems, and neither method looks
      // in the other's list.
      return HasData ? GameData.GemData.Gems.Get(id) : null;
    }

    public SceneObject GetActive(long id)
    {
      // This is a linear search by id, and it returns null when no active gem matches.
      return HasData ? GameData.GemData.ActiveGems.Find(so => so.Id == id) : null;
    }

    public List<int> ActivatedSlots
    {
      get { return HasData ? GameData.GemData.ActivatedSlots : null; }
    }

    public double GetTroopsBonusAttack(SceneObjectType troopType)
    {
      if (!HasData || ActiveGems == null)
      {
        return 0;
      }

      double bonus = 0.0;
      foreach (SceneObject gemObject in ActiveGems)
      {
        if (gemObject.Type.GemInfo.AffectedTypes.Contains(troopType.Id) && troopType.TroopsInfo.KindId == TroopsKindId.Attacking)
        {
          // Levels are 1-based, so index Level-1 is used. Two matching gems with attack bonuses of
          // 0.05 and 0.03 give 0.08.
          bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.AttackBonus;
        }
      }

      return bonus;
    }

    public double GetTroopsBonusDefence(SceneObjectType troopType, TroopsGroupId groupId)
    {
      if (!HasData || ActiveGems == null)
      {
        return 0;
      }

      double bonus = 0.0;
      foreach (SceneObject gemObject in ActiveGems)
      {
        if (gemObject.Type.GemInfo.AffectedTypes.Contains(troopType.Id) && troopType.TroopsInfo.KindId == TroopsKindId.Defensive)
        {
          // Only the defence field for the given group is added. Any group other than these four
          // adds nothing.
          switch (groupId)
          {
            case TroopsGroupId.Aerospace:
              bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceAerospaceBonus; 
              break;
            case TroopsGroupId.Armoured:
              bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceArmouredBonus;  
              break;
            case TroopsGroupId.Artillery:
              bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceArtilleryBonus; 
              break;
            case TroopsGroupId.Infantry:
              bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceInfantryBonus; 
              break;
          }
        }
      }

      return bonus;
    }

    public double GetTroopsBonusDefenceAverage(SceneObjectType troopType)
    {
      if (!HasData || ActiveGems == null)
      {
        return 0;
      }

      double bonus = 0.0;
      foreach (SceneObject gemObject in ActiveGems)
      {
        if (gemObject.Type.GemInfo.AffectedTypes.Contains(troopType.Id) && troopType.TroopsInfo.KindId == TroopsKindId.Defensive)
        {
          bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceInfantryBonus;
          bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceArmouredBonus;
          bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceArtilleryBonus;
          bonus += gemObject.Type.GemInfo.LevelInfos[gemObject.Level - 1].Bonus.DefenceAerospaceBonus; 
        }
      }

      // Divides by 4 whatever the gem count, so the result is the sum over gems of each gem's
      // four-group average. One gem with 0.1, 0.2, 0 and 0.1 gives 0.4 / 4 = 0.1.
      return bonus / 4;
    }

    public int? ActiveGemsCount
    {
      get
      {
        // With gems disabled, or with no stored count, the settings value is returned even when
        // gem data exists.
        if (AppModel.Settings.Features.Unit.GemsEnabled && HasData && (GameData.GemData.ActiveGemsCount != null))
        {
          return GameData.GemData.ActiveGemsCount;
        }
        return AppModel.Settings.Features.Unit.InitialGemCount;
      }
    }
  }
}
