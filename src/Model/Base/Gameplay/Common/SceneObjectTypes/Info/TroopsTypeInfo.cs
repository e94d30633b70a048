/*
 * Defines troop types: TroopsTypeInfo gives a type's group, kind, support parameters, die priority
 * and per-level TroopsLevelInfo entries. Each level carries resources, battle parameters and
 * behaviour, speed, capacity and points. BattleParameters answers defence queries over its
 * per-group list, and SupportParameters answers which troop types a type supports and what its
 * largest scaled bonuses are. TroopsTypeInfoHelper turns kind and group ids into display labels
 * through the Localizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Static.Technologies;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {


    public class TroopsTypeInfo : ILeveledTypeInfo<TroopsLevelInfo> {
        [JsonAttribute("g")]
        public TroopsGroupId GroupId;
        [JsonAttribute("k")]
        public TroopsKindId KindId;
        [JsonAttribute("s")]
        public SupportParameters SupportParameters;
        [JsonAttribute("p")]
        public int DiePriority;
        [JsonAttribute("lc")]
        public TroopsLevelInfo[] LevelInfos { get; set; }
        /// <summary>
        /// None for a type whose troops rewards give no troops boost.
        /// </summary>
        [JsonAttribute("tb")]
        public TroopsBoostType? TimeBoostType;
    }

    /// <summary>
    /// Per-level troop data held in TroopsTypeInfo.LevelInfos, so level 1 is the first element when
    /// it is read through GetLevelInfo.
    /// </summary>
    public class TroopsLevelInfo {
        [JsonAttribute("r")]
        public Resources Resources;
        [JsonAttribute("b")]
        public BattleParameters BattleParameters;
        [JsonAttribute("h")]
        public BattleBehaviour BattleBehaviour;
        [JsonAttribute("s")]
        public double Speed;
        [JsonAttribute("c")]
        public double ResourcesCapacity;
        [JsonAttribute("a")]
        public double Antigen;
        [JsonAttribute("z")]
        public double DefensePoints;
        [JsonAttribute("n")]
        public double AttackPoints;
    }

    /// <summary>
    /// Defense holds one entry per troop group. Every method below iterates it, so each expects the
    /// list to be set.
    /// </summary>
    public class BattleParameters {
        [JsonAttribute("a")]
        public double Attack;
        [JsonAttribute("d")]
        public List<DefenseItem> Defense;

        /// <summary>
        /// A linear scan that returns the defence of the first entry for groupId. A group that is
        /// missing from the list yields 0, not an error.
        /// </summary>
        public double GetDefence(TroopsGroupId groupId) {
            foreach (var item in Defense) {
                if (item.TroopsGroupId == groupId)
                    return item.Defense;
            }
            return 0;
        }
        /// <summary>
        /// Среднее значение защиты
        /// </summary>
        /// <returns>средняя защита против всех юнитов</returns>
        public double GetAverageDefence() {
            // An empty list returns 0 up front, since 0 divided by 0 would give NaN. Example:
            // defences 10, 20 and 30 average to 20.
            if (Defense.Count == 0)
                return 0;
            double sum = 0;
            foreach (var item in Defense) {
                sum += item.Defense;
            }
            return sum / Defense.Count;
        }

        public double GetTopDefence() {
            // Starts at 0, so an empty list gives 0 and a negative defence is never returned.
            // Example: 5, 12 and 8 give 12.
            double top = 0;
            foreach (var item in Defense) {
                if (item.Defense > top)
                    top = item.Defense;
            }
            return top;
        }
    }

    public class DefenseItem {
        [JsonAttribute("g")]
        public TroopsGroupId TroopsGroupId;
        [JsonAttribute("d")]
        public double Defense;
    }

    /// <summary>
    /// Capacity scales the best bonus in the Max properties. The three lists pair troop type ids
    /// with bonuses.
    /// </summary>
    public class SupportParameters {
        [JsonAttribute("c")]
        public int Capacity;
        [JsonAttribute("a")]
        public List<SupportItem> Attack;
        [JsonAttribute("i")]
        public List<SupportItem> Intelligence;
        [JsonAttribute("d")]
        public List<SupportItem> Defense;

        public bool Supports(TroopsTypeId typeId) {
            // A null list is skipped. The method returns true as soon as typeId appears in any of
            // Attack, Intelligence or Defense, whatever its bonus.
            return (Attack != null && Attack.Any(item => item.TroopsTypeId == typeId)) ||
                   (Intelligence != null && Intelligence.Any(item => item.TroopsTypeId == typeId)) ||
                   (Defense != null && Defense.Any(item => item.TroopsTypeId == typeId))
                ;
        }

        /// <summary>Максимальное увеличение при атаке</summary>
        [JsonSkip]
        public double MaxAttack {
            // Returns the highest single bonus in the list times Capacity, and JsonSkip keeps
            // these computed values out of the JSON mapping. Example: bonuses 0.1 and 0.25 with
            // Capacity 4 give 1.0, and a null or empty list gives 0.
            get { return GetMaxValue(Attack) * Capacity; }
        }

        /// <summary>Максимальное увеличение при защите</summary>
        [JsonSkip]
        public double MaxDefence {
            get { return GetMaxValue(Defense) * Capacity; }
        }

        /// <summary>Максимальное увеличение при разведке</summary>
        [JsonSkip]
        public double MaxIntelligence {
            get { return GetMaxValue(Intelligence) * Capacity; }
        }



        /// <summary>
        /// Picks the list that matches the kind: Attacking uses Attack, Defensive uses Defense and
        /// Recon uses Intelligence. It returns that list's troop type ids as ints in a new list,
        /// and any other kind throws.
        /// </summary>
        public IEnumerable<int> GetSupportedGroup(TroopsKindId currentKind) {
            switch (currentKind) {
                case TroopsKindId.Attacking:
                    return Attack.Select(x => (int)x.TroopsTypeId).ToList();


                case TroopsKindId.Defensive:
                    return Defense.Select(x => (int)x.TroopsTypeId).ToList();

                case TroopsKindId.Recon:
                    return Intelligence.Select(x => (int)x.TroopsTypeId).ToList();


                default:
                    throw new Exception("Invalid TroopsKindId");
            }
        }

        private double GetMaxValue(List<SupportItem> items) {
            double max = 0;
            // A null list counts as no bonus. Because max starts at 0, only positive bonuses can
            // raise it.
            if (items == null)
                return max;
            for (int i = 0; i < items.Count; i++) {
                var item = items[i];
                if (item.Bonus > max)
                    max = item.Bonus;
            }
            return max;
        }
    }

    public class SupportItem {
        [JsonAttribute("t")]
        public TroopsTypeId TroopsTypeId;
        [JsonAttribute("b")]
        public double Bonus;
    }

    public class BattleBehaviour {
        [JsonAttribute("d")]
        public bool AbsoluteLosses;
        [JsonAttribute("c")]
        public bool CivilUnit;
    }

    public static class TroopsTypeInfoHelper {
        /// <summary>
        /// Maps each troop kind to its localized label through Localizer.Instance. Any other kind
        /// throws, so a new TroopsKindId needs a case here.
        /// </summary>
        public static string GetUnitKind(TroopsKindId kind) {
            switch (kind) {
                case TroopsKindId.Attacking:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindAttacking");

                case TroopsKindId.Defensive:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindDefensice");

                case TroopsKindId.Recon:
                    return Localizer.Instance.Localize("forms-unitInfo-troopsKindRecon");

                default:
                    throw new Exception("invalid unit kind");
            }

        }

        public static string GetUnitGroup(TroopsGroupId groupId) {

            // Each base group shares one label with its "2" variant. Bugs returns fixed text
            // without localization, and any group not listed throws.
            switch (groupId) {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:

                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupInfantry");

                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:

                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupCavalery");

                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:

                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupBestiary");
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:

                    return Localizer.Instance.Localize("forms-unitInfo-troopsGroupMagistrate");

                case TroopsGroupId.Bugs:

                    return "Bugs";

                case TroopsGroupId.Robots:

                    return Localizer.Instance.Localize("forms-unitInfo-unitKindRobots");

                default:
                    throw new Exception("Invalid group id");
            }
        }
    }
}
