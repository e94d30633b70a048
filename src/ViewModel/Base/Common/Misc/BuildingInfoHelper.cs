/*
 * Works out what the building info form shows for a scene object: its functional kind, lock state,
 * bonus and description layout, construction panel, and extra localized texts.
 * GetBuildingDescriptionType and GetConstructionInfoType take the results of GetBuildingStateType
 * and GetBuildingBonusType as inputs. IsInstantUpgradeAvailable chains the state and construction
 * steps itself. Missing requirements of the black market pack item kind are ignored when judging
 * locks and when listing requirements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Forms.BuildingInfo;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class BuildingInfoHelper
    {
        public enum BuildingFunctionType
        {
            Regular = 0,
            Decor = 1,
            Defense = 2,
            Military = 3,
        }

        public enum BuildingStateType
        {
            Locked = 0,
            Unlocked = 1,
            LockedRequireAchievement = 2,
            Build = 3,
        }

        public enum BuildingDescriptionType
        {
            BonusWithDependences = 0,
            BonusWithoutDependences = 1,
            ResourceWithStorage = 2,
            None = 3,
        }

        public enum BuildingBonusType
        {
            CurrentLevel = 0,
            CurrentAndNextLevel = 1,
            None = 2,
        }

        public enum BuildingConstructionInfoType
        {
            ConstructionInfo = 0,
            RequiredInfo = 1,
            None = 2,
        }

        /// <summary>
        /// Slot kind is checked before the decor flag, so a building in a Decor, Gate, Robots or
        /// Turrets slot counts as Defense even when IsDecor is set. Otherwise decor wins over
        /// military, and everything else is Regular.
        /// </summary>
        public static BuildingFunctionType GetBuildingFunctionalType(SceneObject so)
        {
            var info = so.Type.BuildingInfo;

            if (info.SlotKind == SlotKindId.Decor ||
                info.SlotKind == SlotKindId.Gate ||
                info.SlotKind == SlotKindId.Robots ||
                info.SlotKind == SlotKindId.Turrets)
                return BuildingFunctionType.Defense;

            if (info.IsDecor)
                return BuildingFunctionType.Decor;
            else if (info.IsMilitary)
                return BuildingFunctionType.Military;
            else
                return BuildingFunctionType.Regular;
        }

        /// <summary>
        /// Checks run in priority order. A built resource building whose level info has a positive
        /// storage limit is ResourceWithStorage whatever the other inputs are. With dependents and
        /// a bonus, any state except Build gives BonusWithDependences. In the Build state that case
        /// falls through and ends as None unless the building is the gems lab. Without dependents,
        /// a bonus or the gems lab type gives BonusWithoutDependences.
        /// </summary>
        public static BuildingDescriptionType GetBuildingDescriptionType(SceneObject sceneObject, int level,
                                                                         BuildingBonusType bonusType,
                                                                         bool dependentObjExistance,
                                                                         BuildingFunctionType functionType,
                                                                         BuildingStateType stateType)
        {
            var info = sceneObject.Type.BuildingInfo;
            var leveledInfo = info.GetLevelInfo<BuildingLevelInfo>(level);

            if (info.IsResource &&
                leveledInfo != null &&
                leveledInfo.LocalStorageLimit != null &&
                leveledInfo.LocalStorageLimit.GetAny() > 0 && 
                sceneObject.IsBuilt)
                return BuildingDescriptionType.ResourceWithStorage;

            if (dependentObjExistance &&
                bonusType != BuildingBonusType.None &&
                stateType != BuildingStateType.Build)
                return BuildingDescriptionType.BonusWithDependences;

            if ((!dependentObjExistance && bonusType != BuildingBonusType.None) || 
                sceneObject.TypeId == BuildingTypeId.BuildingIdGemsLab)
                return BuildingDescriptionType.BonusWithoutDependences;

            return BuildingDescriptionType.None;
        }

        public static BuildingDependentObjContext.DependentObjectsType GetGependentObjectsType(BuildingBonusType bonusType)
        {
            // A None bonus casts to the enum's underlying value 1, and any other bonus casts to 0.
            return (BuildingDependentObjContext.DependentObjectsType)(bonusType == BuildingBonusType.None ? 1 : 0);
        }

        /// <summary>
        /// An achievement requirement outranks every other state and is reported through
        /// missingAchievementId, which stays null otherwise. The remaining missing objects lock the
        /// building only if some of them are not black market pack items. With none left, a built
        /// object is Build and an unbuilt one is Unlocked.
        /// </summary>
        public static BuildingStateType GetBuildingStateType(UserReadContext user, SceneObject so,
            out int? missingAchievementId)
        {
            missingAchievementId = null;
            if (so.Buyable.MissingObjects != null)
            {
                var achievement = so.Buyable.MissingObjects.FirstOrDefault(mo => mo.RequiredType == RequiredType.Achievement);
                if (achievement != null)
                {
                    missingAchievementId = achievement.TypeId;
                    return BuildingStateType.LockedRequireAchievement;                
                }
            }

            if (so.Buyable.MissingObjects != null && so.Buyable.MissingObjects.Any(o => o.RequiredType != RequiredType.BlackMarketPackItem))
                return BuildingStateType.Locked;

            return so.IsBuilt ? BuildingStateType.Build : BuildingStateType.Unlocked;
        }

        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject, BuildingBonus bonus)
        {
            // The gems lab skips the empty-bonus test, so it never gets None here. A bonus counts
            // as empty when it is null, or when it has no name, an empty value and resources whose
            // GetAny magnitude is within double.Epsilon.
            if (sceneObject.TypeId == BuildingTypeId.BuildingIdGemsLab)
            {
            }
            else if (bonus == null || (bonus.Name == null && string.IsNullOrEmpty(bonus.Value) && (bonus.Resources == null || Math.Abs(bonus.Resources.GetAny()) <= double.Epsilon)))
            {
                return BuildingBonusType.None;
            }

            return GetBuildingBonusType(sceneObject);
        }

        /// <summary>
        /// Built upgradeable objects show the current and the next level. Anything else, including
        /// unbuilt objects, shows only the current level.
        /// </summary>
        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject)
        {
            return sceneObject.IsUpgradeable && sceneObject.IsBuilt ? BuildingBonusType.CurrentAndNextLevel : BuildingBonusType.CurrentLevel;
        }

        /// <summary>
        /// Preview mode never shows the panel. Construction details appear for unlocked buildings,
        /// achievement-locked buildings, and built ones that are upgradeable or broken. Plain locks
        /// show the requirements, and a built building that is neither upgradeable nor broken gets
        /// None.
        /// </summary>
        public static BuildingConstructionInfoType GetConstructionInfoType(SceneObject sceneObject, BuildingStateType stateType, BuildingInfoTabContext.Mode mode)
        {
            if (mode == BuildingInfoTabContext.Mode.Preview)
                return BuildingConstructionInfoType.None;

            if (stateType == BuildingStateType.Unlocked ||
                (stateType == BuildingStateType.Build && (sceneObject.IsUpgradeable || sceneObject.BuildingInfo.Broken)) ||
                (stateType == BuildingStateType.LockedRequireAchievement))
                return BuildingConstructionInfoType.ConstructionInfo;

            if (stateType == BuildingStateType.Locked)
                return BuildingConstructionInfoType.RequiredInfo;

            return BuildingConstructionInfoType.None;
        }

        public static IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(ICollection<RequiredObject> requiredObjects, long sot)
        {
            // lastIndex is taken from the whole collection, while Select numbers only the items
            // left after pack items are removed. The separator is hidden on the item whose
            // filtered index equals lastIndex. The query is lazy and runs again on each
            // enumeration.
            var lastIndex = requiredObjects.Count() - 1;
            
            return requiredObjects
                    .Where(o => o.RequiredType != RequiredType.BlackMarketPackItem)
                    .Select((requiredObject, index) => new RelatedObjItemContext.State
                        {
                            RequiredObject = requiredObject,
                            ShowSeparator = !(index == lastIndex)
                        });
        }

        /// <summary>
        /// Unbuilt objects list what building requires, and built ones list what the next upgrade
        /// requires.
        /// </summary>
        public static string GetRequiredObjectsTitle(SceneObject sceneObject)
        {
            return !sceneObject.IsBuilt ? "forms-buildingInfo-required" : "forms-buildingInfo-requiredForUpgrade";
        }

        public static int? GetTroopTypeId(SceneObject so, BuildingTypeInfo buildingInfo)
        {
            // At level 0 the troop type is read from the level 1 entry of the given type info
            // instead of from the object's own level info.
            return so.Level != 0 ? so.GetBuildingLevelInfo().TroopsTypeId : buildingInfo.GetLevelInfo<BuildingLevelInfo>(1).TroopsTypeId;
        }

        public static bool GetDefenceButtonsVisibility(SceneObject sceneObject, BuildingTypeInfo buildingInfo, BuildingStateType buildingState)
        {
            // The buttons show only for built robot defences whose construction is not in
            // progress.
            return (buildingState == BuildingStateType.Build &&
                    buildingInfo.IsDefensive &&
                    buildingInfo.DefensiveKind == DefensiveKind.Robot &&
                    !sceneObject.ConstructionInfo.IsInProgress);
        }

        /// <summary>
        /// An object counts as a clicker when it is a built resource building and its current
        /// level's storage limit is non-empty. GetBuildingDescriptionType tests for a positive
        /// GetAny instead.
        /// </summary>
        private static bool IsResourceClicker(SceneObject sceneObject)
        {
            var info = sceneObject.Type.BuildingInfo;
            var leveledInfo = info.GetLevelInfo<BuildingLevelInfo>(sceneObject.Level);

            return info.IsResource && leveledInfo != null && leveledInfo.LocalStorageLimit != null && !leveledInfo.LocalStorageLimit.IsEmpty() && sceneObject.IsBuilt;
        }

        /// <summary>
        /// Joins up to three optional parts and places a blank line only between parts that are
        /// present. For example, with no resource text but both other parts, the format becomes
        /// {1}\n\n{2}. With no parts the format stays empty and an empty string is returned.
        /// </summary>
        public static string GetExtraDescription(SceneObject so)
        {
            var localizer = Localizer.Instance;
            var format = string.Empty;
            var resourceBuildingDesc = GetResourceBuildingDescription(so);
            var hasResourceBuildingDesc = !string.IsNullOrEmpty(resourceBuildingDesc);
            
            if (hasResourceBuildingDesc)
            {
                format = "{0}";
            }

            // Only objects whose price needs construction items add the requirement text. The
            // argument is passed as empty otherwise, so each placeholder keeps its position.
            var showConstructionItemsReq = so.SaleableInfo != null && so.SaleableInfo.Price.ConstructionItems > 0;
            
            if (showConstructionItemsReq)
            {
                format += (!hasResourceBuildingDesc) ? "{1}" : "\n\n{1}";
            }
            
            var troopsMovingToBunkerDesc = GetTroopsMovingToBunkerDescription(so.Type);
            if (!string.IsNullOrEmpty(troopsMovingToBunkerDesc))
            {
                format += (!hasResourceBuildingDesc && !showConstructionItemsReq) ? "{2}" : "\n\n{2}";
            }

            return string.Format(format,
                                    resourceBuildingDesc,
                                    (!showConstructionItemsReq) ? string.Empty : localizer.Localize("forms-buildingInfo-constructionItemsRequirment"),
                                    troopsMovingToBunkerDesc);
        }

        private static string GetTroopsMovingToBunkerDescription(SceneObjectType sot)
        {
            var localizer    = Localizer.Instance;
            string troopName;

            // Only the four bunker types have a text; any other type returns empty before the
            // level scan.
            switch (sot.Id)
            {
                case BuildingsTypeId.DEFENSE_INFANTRY_BUNKER:
                    troopName = "forms-buildingInfo-autoBunker-infantry";
                    break;

                case BuildingsTypeId.DEFENSE_ARMORED_BUNKER:
                    troopName = "forms-buildingInfo-autoBunker-armoured";
                    break;

                case BuildingsTypeId.DEFENSE_ARTILLERY__BUNKER:
                    troopName = "forms-buildingInfo-autoBunker-artillery";
                    break;

                case BuildingsTypeId.DEFENSE_AIR__BUNKER:
                    troopName = "forms-buildingInfo-autoBunker-air";
                    break;

                default:
                    return string.Empty;
            }

            var unlockLevel = 0;
            
            // Find first level with TroopsMovedToBunkerAfterFinished dict property set
            for (var i = 0; i < sot.BuildingInfo.LevelInfos.Length; i++)
            {
                if (sot.BuildingInfo.LevelInfos[i].TroopsMovedToBunkerAfterFinished != null && 
                    sot.BuildingInfo.LevelInfos[i].TroopsMovedToBunkerAfterFinished.Count > 0)
                {
                    // Converts the zero-based index to a level number, so a first match at index 2
                    // reports level 3. With no match unlockLevel stays 0 and the result is empty.
                    unlockLevel = i + 1;
                    break;
                }
            }

            return unlockLevel <= 0 ? string.Empty : localizer.Localize(troopName, unlockLevel);
        }

        public static string GetResourceBuildingDescription(SceneObject sceneObject)
        {
            // Only the warehouse, the logistics center and resource clickers get a text, and every
            // other object returns empty before the switch. As a result, the default branch serves
            // only clickers.
            if (sceneObject.TypeId != BuildingTypeId.BuildingIdWarehouse && !IsResourceClicker(sceneObject) && sceneObject.TypeId != BuildingTypeId.BuildingIdLogisticsCenter)
                return String.Empty;
            
            switch (sceneObject.TypeId)
            {
                case BuildingTypeId.BuildingIdWarehouse:
                return Localizer.Instance.Localize("forms-buildingInfo-bunkerRecommendation");
                case BuildingTypeId.BuildingIdLogisticsCenter:
                    // The logistics center uses one of two keys, depending on whether Facebook can
                    // be used.
                    return AppViewModel.Facebook.CanUse ? 
                        Localizer.Instance.Localize("forms-buildingInfo-logisticCenterExtraText") : 
                        Localizer.Instance.Localize("forms-buildingInfo-logisticCenterExtraText-china"); 
                default:
                return Localizer.Instance.Localize("forms-buildingInfo-resourceProduction-description");
            }
        }

        /// <summary>
        /// An unbuilt object reports the level it would reach, and a built one its current level.
        /// GetBuildingLevelInfo uses the same rule.
        /// </summary>
        public static int GetBuildingLevel(SceneObject sceneObject)
        {
            var level = !sceneObject.IsBuilt ? sceneObject.NextLevel : sceneObject.Level;
            return level;
        }

        public static string GetBuildingLevelString(SceneObject sceneObject)
        {
            // Unbuilt objects and types without levels show no level text. Otherwise the localized
            // label is followed by the current and the maximum level, as in label 3/10.
            if (!sceneObject.IsBuilt || sceneObject.Type.SaleableInfo.LevelsCount < 1)
                return string.Empty;
            
            var localizer = Localizer.Instance;
            var stringKey = localizer.Localize("forms-buildingInfo-level");

            return string.Format("{0} {1}/{2}", stringKey, sceneObject.Level, sceneObject.MaxLevel);
        }

        public static string GetProducedResourcesString(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            // The stored amount is cut to a whole number before it is shown against the level's
            // limit.
            return string.Format("{0} / {1}", (long)sceneObject.BuildingInfo.LocalStorage.GetAny(), buildingLevelInfo.LocalStorageLimit.GetAny());
        } 

        public static string GetStorageFillingLeftTimeString(TimeSpan time)
        {
            var storageFillingLeftTimeString = FormatHelper.GetDateTimeString(time, DateFormatModes.Full, false, false, false, false);
            var storageFillingFullyString = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");

            // A zero remaining time means the storage is full, so the full-storage text replaces
            // the formatted time. Both strings are built before the choice is made.
            return time != TimeSpan.Zero ? storageFillingLeftTimeString : storageFillingFullyString;
        }

        public static BuildingLevelInfo GetBuildingLevelInfo(SceneObject sceneObject)
        {
            var level = !sceneObject.IsBuilt ? sceneObject.NextLevel : sceneObject.Level;
            // Returns null when the chosen level is higher than the number of level infos, instead
            // of looking that level up.
            if (level > sceneObject.Type.BuildingInfo.LevelInfos.Length)
                return null;

            var info = sceneObject.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
            
            return info;
        }

        public static bool IsInstantUpgradeAvailable(UserReadContext user ,SceneObject so)
        {
            var buyableStatus = so.Buyable.StatusForInstantBuying;

            // Rejects objects that cannot be bought, that lack requirements other than black
            // market pack items, or that are in progress. It then reuses the state and the
            // Full-mode panel choice, so an upgrade is offered whenever that panel would show
            // anything.
            if (buyableStatus == BuyableStatus.CannotBeBought ||
                (buyableStatus == BuyableStatus.RequiredObjectsMissing && so.Buyable.MissingObjects.Any(o => o.RequiredType != RequiredType.BlackMarketPackItem)) ||
                (so.InProgress))
                return false;

            int? missingAchievementId;
            var state = GetBuildingStateType(user, so, out missingAchievementId);
            var type = GetConstructionInfoType(so, state, BuildingInfoTabContext.Mode.Full);

            return type != BuildingConstructionInfoType.None;
        }
    }
}
