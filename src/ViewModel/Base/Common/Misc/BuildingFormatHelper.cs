/*
 * Chooses localized header texts and preview art levels for building types. GetBuildingStringKey
 * picks a localization key, and GetFormatedBuildingString fills that key with the type name.
 * GetBuildingPreviewLevel classifies a type by fixed id lists and then snaps its level to a
 * threshold table through GetResourceBuildingLevel.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Common.Localization;
using Assets.Dependencies.Utility;

namespace Assets.ViewModel.Base.Common.Misc
{   
    public static class BuildingFormatHelper
    {
        /// <summary>
        /// These are sorted thresholds that preview levels snap down to. Clicker ids use the first
        /// table and the other resource ids use the second.
        /// </summary>
        private static readonly int[] ResourceClickersBuildingsLevels = {2, 3, 5, 7, 10, 36};
        private static readonly int[] ResourceBuildingsLevels = {1, 3, 5, 7, 10, 36};
        private static readonly int[] ResourceBuildings = {108, 109};
        private static readonly int[] ResourceClickerBuildings = {102, 106, 104};
        private static readonly int[] DefenseBuildings = {122, 123, 202};

        public static string GetBuildingStringKey(SceneObjectType type)
        {
            if (type == null)
                return null;

            var info = type.BuildingInfo;

            var defensiveKind = info.DefensiveKind;
            var groupId = info.GroupId;

            var formatStr = "forms-buildingInfo-headergeneralTitle";

            // Tower and robot kinds get the defence key, except the extractor rig. Other defensive
            // kinds keep the general title. Only non-defensive types in one of the four decor
            // groups get the decoration key.
            if (defensiveKind != null)
            {
                if (defensiveKind == DefensiveKind.Tower || defensiveKind == DefensiveKind.Robot)
                { 
                    if (type.Id != BuildingTypeId.BuildingIdExtractorRig)
                        formatStr = "forms-buildingInfo-defenceBuilding";
                }
            }
            else
            {
                switch (groupId)
                {
                    case BuildingGroupId.DecorForSector:
                    case BuildingGroupId.DecorForWalls:
                    case BuildingGroupId.DecorForSectorAndWalls:
                    case BuildingGroupId.DecorForLand:
                        formatStr = "forms-buildingInfo-decoration";
                        break;
                }
            }

            return formatStr;
        }

        public static string GetFormatedBuildingString(SceneObjectType type)
        {
            if (type == null)
                return null;

            return Localizer.Instance.Localize(GetBuildingStringKey(type), type.Name);
        }

        public static int GetBuildingPreviewLevel(SceneObject so)
        {
            return GetBuildingPreviewLevel(so.Type, so.Level);
        }

        public static int GetBuildingPreviewLevel(SceneObjectType sot, int level)
        {
            var isDefenseBuilding  = DefenseBuildings.Contains(sot.Id);
            var isResourceBuilding = ResourceBuildings.Contains(sot.Id);
            var isResourceClicker  = ResourceClickerBuildings.Contains(sot.Id);

            if (isDefenseBuilding || isResourceBuilding || isResourceClicker)
            {
                // Defense ids keep their level, with 0 raised to 1. Resource and clicker ids snap
                // through their matching table, and every other type gives 0.
                return isDefenseBuilding ? (level != 0 ? level : 1) : GetResourceBuildingLevel(!isResourceBuilding ? ResourceClickersBuildingsLevels : ResourceBuildingsLevels, level);
            }
            
            return 0;
        }

        /// <summary>
        /// Returns the largest entry not above level, or the first entry when level is below all of
        /// them, by finding the first index whose next entry exceeds level. For example, in
        /// {1,3,5,7,10,36} level 6 stops at index 2 and gives 5, and level 40 reaches the last
        /// entry and gives 36. The final return is reached only for an empty array.
        /// </summary>
        private static int GetResourceBuildingLevel(int[] arr, int level)
        {
            var len = arr.Length;
            for (var i = 0; i < len; i++)
            {
                if ((i < len - 1 && level < arr[i + 1]) || (level >= arr[i] && i == len - 1))
                    return arr[i];
            }

            return 1;
        }
    }
}
