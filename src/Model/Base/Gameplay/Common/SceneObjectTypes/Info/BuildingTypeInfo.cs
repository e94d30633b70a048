/*
 * Describes a building type: its group, optional defensive and slot kinds, height, flags for
 * breaking, repair, deletion, boosting and cancelling, and its per-level data. Implementing
 * ILeveledTypeInfo lets the 1-based GetLevelInfo extension read LevelInfos. The Is properties
 * classify the type purely by GroupId, so changing the group changes all of them at once.
 */
using Assets.Model.Base.Common.Localization;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info
{

    public class BuildingTypeInfo : ILeveledTypeInfo<BuildingLevelInfo>
    {
        [JsonAttribute("g")]
        public BuildingGroupId GroupId;
        [JsonAttribute("k")]
        public DefensiveKind? DefensiveKind;
        [JsonAttribute("s")]
        public SlotKindId? SlotKind;
        [JsonAttribute("h")]
        public int Height;
        [JsonAttribute("b")]
        public bool CanBeBroken;
        [JsonAttribute("r")]
        public bool CanRepair;
        [JsonAttribute("o")]
        public bool CanRepairedByOwnerOnly;
        [JsonAttribute("d")]
        public bool CanBeDeleted;
        [JsonAttribute("n")]
        public bool BoostIsNotAllowed;
        [JsonAttribute("c")]
        public bool CancelIsNotAllowed;
        [JsonAttribute("l")]
        public bool NotApplyBonusForBuilding;
        /// <summary>
        /// Uses the same "lc" key as the interface property. GetLevelInfo reads Length, so it
        /// expects this array to be set.
        /// </summary>
        [JsonAttribute("lc")]
        public BuildingLevelInfo[] LevelInfos { get; set; }

       /// <summary>
       /// Administrative, Military, Resource and BlackMarket count as functional. Defensive, Hidden
       /// and every decor group do not.
       /// </summary>
       public bool IsFunctional
        {
            get
            {
                return GroupId == BuildingGroupId.Administrative || GroupId == BuildingGroupId.Military || GroupId == BuildingGroupId.Resource || GroupId == BuildingGroupId.BlackMarket;
            }
        }

        public bool IsMilitary
        {
            get
            {
                return GroupId == BuildingGroupId.Military;
            }
        }

        public bool IsResource
        {
            get
            {
                return GroupId == BuildingGroupId.Resource;
            }
        }

        public bool IsAdministrative
        {
            get
            {
                return GroupId == BuildingGroupId.Administrative;
            }
        }

        public bool IsDefensive
        {
            get
            {
                return GroupId == BuildingGroupId.Defensive;
            }
        }

        public bool IsDecor
        {
            get
            {
                // The four decor groups never overlap the functional ones, and Defensive is
                // neither decor nor functional. For example, a Defensive building gives
                // IsDefensive true but IsFunctional and IsDecor false.
                return GroupId == BuildingGroupId.DecorForLand || GroupId == BuildingGroupId.DecorForSector || GroupId == BuildingGroupId.DecorForSectorAndWalls || GroupId == BuildingGroupId.DecorForWalls;
            }
        }
    }
}
