/*
 * Describes an inventory item type: rareness, group, the troop types and groups it affects, tier
 * and raid-level requirements, base bonus ranges and per-level bonuses. GetBonusInfo turns the
 * level array into cumulative bonus values for one affected group. GetFirstBonusInfo is that same
 * call for the first group.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {

    public class InventoryItemTypeInfo : ILeveledTypeInfo<InventoryItemLevelInfo> {
        [JsonAttribute("r")]
        public InventoryItemRareness Rareness;
        [JsonAttribute("g")]
        public InventoryItemGroup Group;
        [JsonAttribute("a")]
        public List<int> AffectedTroopsTypeIds;
        [JsonAttribute("f")]
        public List<int> AffectedTroopsGroups;
        [JsonAttribute("rs")]
        public int? RequiredTier;
        [JsonAttribute("m")]
        public int? RequiredRaidLocationMinLevel;
        [JsonAttribute("ma")]
        public double MinBaseAttackBonus;
        [JsonAttribute("mx")]
        public double? MaxBaseAttackBonus;
        [JsonAttribute("md")]
        public double MinBaseDefenseBonus;
        [JsonAttribute("xd")]
        public double? MaxBaseDefenseBonus;
        [JsonAttribute("li")]
        public InventoryItemLevelInfo[] LevelInfos { get; set; }

        public InventoryItemPowerInfo GetFirstBonusInfo() {
            return GetBonusInfo(0);
        }

        /// <summary>
        /// The bonus to the index-th troop group the type affects: attack when its levels add
        /// attack, defence otherwise, its value at a level being the sum of the levels up to it.
        /// </summary>
        public InventoryItemPowerInfo GetBonusInfo(int index) {
            // Attack versus defence is decided from the first level alone. index only picks the
            // Group, so Values are the same for every index.
            var isAttacking = LevelInfos[0].AttackBonus > 0;
            double sum = 0;
            // The lambda captures sum and adds to it as Select runs, so each entry is the running
            // total. ToArray runs the sequence once; without it, every later enumeration would
            // keep adding to sum. Example: attack bonuses 2, 3 and 5 give Values 2, 5 and 10.
            return new InventoryItemPowerInfo {
                Group = (TroopsGroupId)AffectedTroopsGroups[index],
                IsAttacking = isAttacking,
                Values = LevelInfos.Select(l => sum += isAttacking ? l.AttackBonus : l.DefenseBonus).ToArray()
            };
        }
    }

    public class InventoryItemLevelInfo {
        [JsonAttribute("a")]
        public double AttackBonus;
        [JsonAttribute("d")]
        public double DefenseBonus;
        [JsonAttribute("sb")]
        public double PowderDustAmount;
    }
}
