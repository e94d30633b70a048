/*
 * Holds what one level of a building provides: resources, storage limits, mining and troop
 * acceleration, caravan and defence values and other per-level numbers, each bound to a short JSON
 * key. BuildingTypeInfo keeps these in LevelInfos, where the GetLevelInfo extension maps level 1
 * to the first element and returns null outside the array.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class BuildingLevelInfo {
        [JsonAttribute("r")]
        public Resources Resources;
        [JsonAttribute("p")]
        public Resources ProtectedResources;
        [JsonAttribute("s")]
        public Resources StorageLimit;
        [JsonAttribute("l")]
        public Resources LocalStorageLimit;
        [JsonAttribute("a")]
        public Resources MiningAcceleration;
        [JsonAttribute("k")]
        public double ConsumptionBonusPercent;
        [JsonAttribute("b")]
        public Dictionary<int, int> TroopsAcceleration;
        /// <summary>
        /// The nullable ints from here on stay null when a level does not set them, so callers can
        /// tell an absent value from zero. ConsumptionBonusPercent and RobberyCountBonus are plain
        /// values that default to 0 instead.
        /// </summary>
        [JsonAttribute("c")]
        public int? BuildingAcceleration;
        [JsonAttribute("d")]
        public int? ResearchAcceleration;
        [JsonAttribute("e")]
        public int? NumberOfAllies;
        [JsonAttribute("f")]
        public int? CaravanQuantity;
        [JsonAttribute("g")]
        public int? CaravanCapacityPercent;
        [JsonAttribute("h")]
        public int? CaravanSpeed;
        [JsonAttribute("rr")]
        public int? MineRadarRadius;
        [JsonAttribute("w")]
        public int? TroopsTypeId;
        [JsonAttribute("x")]
        public int? DefenceBonusPoints;
        [JsonAttribute("y")]
        public int? DefenceIntelligencePoints;
        [JsonAttribute("z")]
        public int? CyborgsPerDay;
        [JsonAttribute("t")]
        public long? RepairSeconds;
        [JsonAttribute("i")]
        public int? GemCraftLevelLimit;
        [JsonAttribute("u")]
        public double? FreeLossesResurrectionPercentAttack;
        [JsonAttribute("ud")]
        public double? FreeLossesResurrectionPercentDefence;
        [JsonAttribute("m")]
        public int RobberyCountBonus;
        [JsonAttribute("j")]
        public Dictionary<int, double> TroopsQueueHoursLimit;
        [JsonAttribute("tb")]
        public Dictionary<int, double> TroopsMovedToBunkerAfterFinished;
        [JsonAttribute("v")]
        public bool IsAdditionalLevel;
    }
}
