/*
 * Holds what one technology level grants: troop bonuses keyed by int, caravan values, extra
 * moving-unit and army-size limits, and a dynamic mining speed. MovingUnitCount and ArmySize are
 * the nested value groups that hold those limits.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {

    /// <summary>
    /// Serializable marks the class for .NET serialization on top of its JSON keys, and
    /// TechnologyTypeInfo carries the same attribute.
    /// </summary>
    [Serializable]
    public class TechnologyLevelInfo {
        [JsonAttribute("b")]
        public Dictionary<int, int> TroopsBonus;
        [JsonAttribute("f")]
        public int? CaravanQuantity;
        [JsonAttribute("g")]
        public int? CaravanCapacityPercent;
        [JsonAttribute("h")]
        public int? CaravanSpeed;
        [JsonAttribute("u")]
        public MovingUnitCount UnitCountLimitBonus;
        [JsonAttribute("a")]
        public ArmySize ArmySizeLimitBonus;
        [JsonAttribute("m")]
        public Resources DynamicResourceMiningSpeedPerHour;
    }

    public class MovingUnitCount {
        [JsonAttribute("a")]
        public int AttackCount;
        [JsonAttribute("c")]
        public int CaravansCount;
        [JsonAttribute("r")]
        public int ReconCount;
    }

    public class ArmySize {
        [JsonAttribute("s")]
        public int SingleLimit;
        [JsonAttribute("c")]
        public int CooperativeMineLimit;
        [JsonAttribute("e")]
        public int[] EmitterLimits;
    }
}
