/*
 * Pairs a current-level and a next-level bonus row for one building. Set looks up the level info,
 * fills both rows through SetBonusInfo and stores the bonus type as an int for the view.
 * SetBonusInfo picks the row variant by building type. The next-level row is filled only when the
 * object is upgradeable and built; otherwise it keeps whatever it held before.
 */
using System;

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;

namespace Assets.ViewModel.Base.Forms.BuildingInfo {
  public class BuildingBonusesContext : SimpleContext {
    public readonly BuildingBonusContext CurrLevelBonus = new BuildingBonusContext();
    public readonly BuildingBonusContext NextLevelBonus = new BuildingBonusContext();
    public readonly IntProperty BonusTypeId = new IntProperty();


    /// <summary>
    /// The level is used only to look up level info. The next-level row always uses
    /// sceneObject.NextLevel.
    /// </summary>
    public void Set(SceneObject sceneObject, int level, BuildingBonus bonus, BuildingInfoHelper.BuildingBonusType type) {
      var levelInfo = sceneObject.Type.BuildingInfo.GetLevelInfo(level);
      this.SetBonusInfo(sceneObject, levelInfo, bonus);
      this.BonusTypeId.Set((int)type);
    }

    private void SetBonusInfo(SceneObject sceneObject, BuildingLevelInfo levelInfo, BuildingBonus bonus) {
      var buildingInfo = sceneObject.Type.BuildingInfo;
      // Needs a building flagged as a resource whose level info has resources. Only the default
      // branch uses this flag.
      var isResource = sceneObject.Type.IsBuilding && buildingInfo.IsResource && levelInfo.Resources != null;

      var hasNextLevelData = sceneObject.IsUpgradeable && sceneObject.IsBuilt;

      switch (sceneObject.TypeId) {
        case BuildingTypeId.BuildingIdFinancialCorporation:
          this.CurrLevelBonus.SetFunctionalBonus(bonus);
          if (hasNextLevelData) {
            // The next-level bonus is computed here from the type and NextLevel, not passed in by
            // the caller.
            this.NextLevelBonus.SetFunctionalBonus(BuildingBonus.GetBonus(sceneObject.Type, sceneObject.NextLevel));
          }
          break;
        case BuildingTypeId.BuildingIdExtractorRig:
          this.CurrLevelBonus.SetExtractorRigBonus(bonus);
          if (hasNextLevelData) {
            this.NextLevelBonus.SetExtractorRigBonus(BuildingBonus.GetBonus(sceneObject.Type, sceneObject.NextLevel));
          }
          break;
        case BuildingTypeId.BuildingIdGemsLab:
          // The level is clamped to at least 1, so an unbuilt lab at level 0 reads level 1's
          // limit. A null limit leaves the row as it was.
          var level = sceneObject.Type.BuildingInfo.GetLevelInfo(Math.Max(1, sceneObject.Level)).GemCraftLevelLimit;
          if (level.HasValue) {
            this.CurrLevelBonus.SetGems(level.Value);
          }
          if (hasNextLevelData) {
            level = sceneObject.Type.BuildingInfo.GetLevelInfo(sceneObject.NextLevel).GemCraftLevelLimit;
            if (level.HasValue) {
              this.NextLevelBonus.SetGems(level.Value);
            }
          }
          break;
        default:
          this.CurrLevelBonus.Set(bonus, isResource);
          if (hasNextLevelData) {
            this.NextLevelBonus.Set(BuildingBonus.GetBonus(sceneObject.Type, sceneObject.NextLevel), isResource);
          }
          break;
      }
    }
  }
}
