/*
 * Fills the sections of a building info panel for one scene object. Set resolves the object, its
 * level, its bonus and the bonus type. It then updates resource performance and dependent objects,
 * computes the description type, and finally fills the bonuses. The order matters: the description
 * type reads DependentObjects.DependentObjExistance, which the state-dependent step updates first.
 */
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Forms.BuildingInfo {
  public class BuildingCharacteristicsContext : SimpleContext {
    public readonly IntProperty DescriptionTypeId = new IntProperty();
    public readonly ResourcePerfomanceContext ResourcesInfo = new ResourcePerfomanceContext();
    public readonly BuildingDependentObjContext DependentObjects = new BuildingDependentObjContext();
    public readonly StatueAchievementProgressContext StatueProgress = new StatueAchievementProgressContext();
    public readonly BuildingBonusesContext Bonuses = new BuildingBonusesContext();

    /// <summary>
    /// Kept so ResourcesInfo receives the ref rather than the resolved object.
    /// </summary>
    private UserRef<SceneObject> _soRef;
    public void Set(UserReadContext user, UserRef<SceneObject> objectRef, BuildingInfoHelper.BuildingStateType buldingStateType) {
      // A null ref leaves every section unchanged.
      if (objectRef.IsNull) {
        return;
      }

      this._soRef = objectRef;
      
      var so = objectRef.Get(user);
      var buildingLevel = BuildingInfoHelper.GetBuildingLevel(so);
      var nextLevelInfo = so.Type.BuildingInfo.GetLevelInfo(buildingLevel);
      var bonus = BuildingBonus.GetBonus(so.Type, buildingLevel);
      var bonusType = BuildingInfoHelper.GetBuildingBonusType(so, bonus);

      // Must run before the description type is computed, because that computation reads the
      // dependent-object state set here.
      this.SetSateDependentInfo(so, nextLevelInfo, buldingStateType, bonusType);

      var functionalType = BuildingInfoHelper.GetBuildingFunctionalType(so);
      var descriiptionType = BuildingInfoHelper.GetBuildingDescriptionType(so, buildingLevel, bonusType, this.DependentObjects.DependentObjExistance, functionalType, buldingStateType);
      this.DescriptionTypeId.Set((int)descriiptionType);

      this.Bonuses.Set(so, buildingLevel, bonus, bonusType);
    }

    private void SetSateDependentInfo(SceneObject sceneObject, BuildingLevelInfo levelInfo, BuildingInfoHelper.BuildingStateType buildingStateType, BuildingInfoHelper.BuildingBonusType bonusType) {
      var buildingInfo = sceneObject.Type.BuildingInfo;
      // Resource performance is refreshed only for built resource buildings that have resources at
      // this level. Otherwise it keeps its previous content.
      if (sceneObject.IsBuilt && buildingInfo.IsResource && levelInfo.Resources != null) {
         this.ResourcesInfo.Set(this._soRef);
      }

      // Dependent objects are refreshed only in the Unlocked state. In other states their
      // existence flag keeps its previous value when the description type is chosen.
      if (buildingStateType == BuildingInfoHelper.BuildingStateType.Unlocked) {
        this.DependentObjects.Set(sceneObject.Type, sceneObject.Level, BuildingInfoHelper.GetGependentObjectsType(bonusType));
      }
    }
  }
}
