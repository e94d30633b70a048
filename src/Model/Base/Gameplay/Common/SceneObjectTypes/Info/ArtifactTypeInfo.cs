/*
 * Describes an artifact type as plain data: its kind, level, rareness, cost and selling price, the
 * troop types it affects, flags for raids and battles, and a set of optional bonuses. Each field
 * is bound to a short JSON key through JsonAttribute, and SceneObjectType carries the object as
 * ArtifactInfo.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class ArtifactTypeInfo {
        [JsonAttribute("k")]
        public ArtifactKindId KindId;
        [JsonAttribute("l")]
        public long Level;
        [JsonAttribute("r")]
        public ArtifactRareness Rareness;
        [JsonAttribute("d")]
        public double? ActiveDays;
        [JsonAttribute("c")]
        public long IssueCost;
        [JsonAttribute("at")]
        public int[] AffectedTypes;
        /// <summary>
        /// Each bonus from here is a nullable double, so a bonus the data leaves out stays null
        /// instead of reading as zero. ResourcesMiningBonus is the exception and is a Resources
        /// value.
        /// </summary>
        [JsonAttribute("ab")]
        public double? AttackBonus;
        [JsonAttribute("db")]
        public double? DefenseBonus;
        [JsonAttribute("rb")]
        public double? IntelligenceBonus;
        [JsonAttribute("mv")]
        public double? MovementSpeedBonus;
        [JsonAttribute("cb")]
        public double? ConstructionSpeedBonus;
        [JsonAttribute("pp")]
        public double? PriceBonus;
        [JsonAttribute("cc")]
        public double? CarryingCapacityBonus;
        [JsonAttribute("tb")]
        public double? TechResearchSpeedBonus;
        [JsonAttribute("sb")]
        public double? SectorDefenseBonus;
        [JsonAttribute("ib")]
        public double? SectorIntelligenceDefenseBonus;
        [JsonAttribute("xb")]
        public Resources ResourcesMiningBonus;
        [JsonAttribute("yb")]
        public double? ResourcesConsumptionBonus;
        [JsonAttribute("x")]
        public bool IssueInRaids;
        [JsonAttribute("b")]
        public bool IssueInBattles;
        [JsonAttribute("p")]
        public Resources SellingPrice;
    }
}
