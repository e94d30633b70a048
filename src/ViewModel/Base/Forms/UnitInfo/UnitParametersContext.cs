/*
 * Fills the text and progress-bar properties of a unit's parameter panel from a player's read
 * context and a troop type. Set is the single entry point: it resolves a mutant to its regular
 * type, caches the bonus percentages, then routes to either a strategist layout, a plain troop
 * layout, or a robot/building layout. The shared bonus fields and _consumption are written early
 * in Set and read later by the defence, consumption and progress helpers, so those helpers are
 * only meaningful after Set has stored them. Bar values come last, from the regular type's first
 * level, scaled against fixed maxima.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    /// <summary>
    /// Holds bindable properties only; nothing is computed until Set is called, and each call
    /// overwrites the previous unit's values.
    /// </summary>
    public class UnitParametersContext : SimpleContext
    {
        /// <summary>
        /// Technology upgrade bonus as a fraction (a 10 percent bonus is stored as 0.1), zero
        /// unless the troops are the player's own.
        /// </summary>
        private double _upgradeBonus;
        /// <summary>
        /// Sum of the alliance, VIP, inventory and effect defence percentages as a fraction; zero
        /// for troops that are not the player's own.
        /// </summary>
        private double _defenceBonus;
        /// <summary>
        /// Per-group gem defence fractions; unlike the other bonuses they are not gated by owner
        /// type.
        /// </summary>
        private double _defenceBonusGemInf;
        private double _defenceBonusGemArm;
        private double _defenceBonusGemArt;
        private double _defenceBonusGemAir;

        public readonly Collection<RelatedObjItemContext> StrategistGroup = new Collection<RelatedObjItemContext>();
        //Runtime info
        public readonly BoolProperty ShowAttack = new BoolProperty();
        public readonly BoolProperty SimpleAttackVisibility = new BoolProperty();
        public readonly BoolProperty ShowStrategist = new BoolProperty();
        public readonly IntProperty ReconAttackerBar = new IntProperty();
        public readonly IntProperty UnitBattleType = new IntProperty();
        public readonly BoolProperty IsRobot = new BoolProperty();
        public readonly BoolProperty ShowTrainingTime = new BoolProperty();
        //Progress list
        public readonly DoubleProperty AttackProgress = new DoubleProperty();
        public readonly DoubleProperty ReconProgress = new DoubleProperty();
        public readonly DoubleProperty DefInfProgress = new DoubleProperty();
        public readonly DoubleProperty DefArmProgress = new DoubleProperty();
        public readonly DoubleProperty DefArtProgress = new DoubleProperty();
        public readonly DoubleProperty DefAirProgress = new DoubleProperty();
        public readonly DoubleProperty SpeedProgress = new DoubleProperty();
        public readonly DoubleProperty CapacityProgress = new DoubleProperty();
        public readonly DoubleProperty ConsumptionProgress = new DoubleProperty();
        public readonly DoubleProperty TrainingTimeProgress = new DoubleProperty();
        //Parameters
        public readonly StringProperty Attack = new StringProperty();
        public readonly StringProperty DefFromInfantry = new StringProperty();
        public readonly StringProperty DefFromArmored = new StringProperty();
        public readonly StringProperty DefFromArtillery = new StringProperty();
        public readonly StringProperty DefFromAir = new StringProperty();

        public readonly StringProperty StrategistUnitsCapacity = new StringProperty();
        public readonly StringProperty StrategistInfo = new StringProperty();

        public readonly StringProperty Speed = new StringProperty();
        public readonly StringProperty Capacity = new StringProperty();
        public readonly StringProperty Consumption = new StringProperty();
        public readonly StringProperty TrainingTime = new StringProperty();
        public readonly StringProperty StrategistMaxBonus = new StringProperty();

        /// <summary>
        /// Level data of the building that produces the unit; when it carries DefenceBonusPoints,
        /// defence is shown as that flat value instead of troop stats.
        /// </summary>
        private BuildingLevelInfo _buildingLevelInfo;
        /// <summary>
        /// Written by GetConsumptionString and read by SetAllProgresses, so consumption must be
        /// computed before the progress bars.
        /// </summary>
        private double _consumption;
        public long UnitTrainingTime { get; private set; }

        private TroopsOwnerType _troopsOwnerType;
        /// <summary>
        /// Always the regular (non-mutant) type after Set; _mutantType keeps the original type when
        /// the input was a mutant and is null otherwise.
        /// </summary>
        private SceneObjectType _type;
        private SceneObjectType _mutantType;

        /// <summary>
        /// Reference maxima for the progress bars; a stat equal to its maximum maps to 1.0 in
        /// GetProgressValue.
        /// </summary>
        const double MaxAttackProgress = 2000d;
        const double MaxDefenceProgress = 1000d;
        const double MaxUnitCapacityProgress = 1800d;
        const double MaxUnitMaintenanceProgress = 12d;
        const double MaxUnitSpeedProgress = 300d;
        const double MaxTrainingTimeProgress = 13000d;

        public void Set(UserReadContext user, SceneObjectType currentTroopType, long unitTrainingTime, UnitInfoContext.UnitSource source, TroopsOwnerType troopsOwnerType, BuildingLevelInfo buildingLevelInfo = null)
        {
            // Cleared first so a mutant from an earlier call cannot leak into this one.
            _mutantType = null;
            _troopsOwnerType = troopsOwnerType;
            _type = currentTroopType;
            UnitTrainingTime = unitTrainingTime;
            // The helper's result replaces the assignment above; a null result means the type is
            // not a mutant and is handled below.
            _type = TroopsHelper.GetRegularTroopIfCurrentMuntant(currentTroopType);
            List<int> buildings;
            // A caller-supplied buildingLevelInfo wins; the lookup only runs when none is given
            // and the troop is tied to at least one building, and only the first listed building
            // is used.
            if (StaticData.Current.TroopsTypeIdToBuildingTypeIds.TryGetValue(currentTroopType.Id, out buildings) && buildingLevelInfo == null)
            {
                var building = StaticData.GetObjectType(buildings[0]);
                if (building != null)
                {
                    // FindIndex is zero-based, so +1 turns it into a level number; if no level
                    // trains this troop, FindIndex returns -1 and the level asked for becomes 0.
                    var level = Array.FindIndex(building.BuildingInfo.LevelInfos, l => l.TroopsTypeId == currentTroopType.Id && l.TroopsTypeId.HasValue) + 1;
                    buildingLevelInfo = building.BuildingInfo.GetLevelInfo(level);
                }
            }
            _buildingLevelInfo = buildingLevelInfo;
            if (_type == null)
            {
                _type = currentTroopType;
            }
            else
            {
                _mutantType = currentTroopType;
            }
            // Display stats come from the mutant's own info when there is one, while bonuses below
            // are looked up by the regular type's id.
            var typeInfo = _mutantType == null ? _type.TroopsInfo : _mutantType.TroopsInfo;
            var bonus = user.Troops.GetTechnologiesBonus(_type.Id);

            // Example for own troops: alliance 5, VIP 10, inventory 0, effect 5 percent gives 0.2.
            _defenceBonus = (_troopsOwnerType != TroopsOwnerType.Own ? 0 : user.Troops.GetAllianceAchievementDefenceBonus() / 100d + user.Vip.GetDeffenseBonus() / 100d + user.Inventory.GetDefensePowerBonus(_type.Id) / 100d + user.Effect.GetDefensePowerBonus() / 100d);
            _defenceBonusGemInf = user.Gem.GetTroopsBonusDefence(_type, TroopsGroupId.Infantry) / 100d;
            _defenceBonusGemArm = user.Gem.GetTroopsBonusDefence(_type, TroopsGroupId.Armoured) / 100d;
            _defenceBonusGemArt = user.Gem.GetTroopsBonusDefence(_type, TroopsGroupId.Artillery) / 100d;
            _defenceBonusGemAir = user.Gem.GetTroopsBonusDefence(_type, TroopsGroupId.Aerospace) / 100d;

            // True only when the producing building defines flat defence points, which switches
            // every defence field to SetBuildingDefence.
            var isDefBuilding = _buildingLevelInfo != null && _buildingLevelInfo.DefenceBonusPoints.HasValue;
            if (bonus != 0 && _troopsOwnerType == TroopsOwnerType.Own)
            {
                _upgradeBonus = (bonus / 100.0f);
            }
            else
            {
                _upgradeBonus = 0;
            }

            // Battle type is taken from the regular type, whereas ShowAttack and ReconAttackerBar
            // below use the mutant info when present.
            UnitBattleType.Set((int)_type.TroopsInfo.KindId);
            // Buildings and robot-group troops fall to the else branch, which shows zero attack
            // and no non-battle parameters.
            if (_type.BuildingInfo == null && _type.TroopsInfo != null && _type.TroopsInfo.GroupId != TroopsGroupId.Robots)
            {
                IsRobot.Set(false);
                ShowAttack.Set(typeInfo.KindId != TroopsKindId.Recon);
                ReconAttackerBar.Set(typeInfo.KindId == TroopsKindId.Recon ? 1 : 0);
                // The cast truncates the attack power to a whole number; own troops get the
                // bonused value, others the pure one.
                double currentAttackPower = (int)(_troopsOwnerType == TroopsOwnerType.Own ? user.Troops.GetAttackPower(_mutantType ?? _type) : user.Troops.GetPureAttackPower(_mutantType ?? _type));
                // Level 1 data is the base for every defence, speed, capacity and consumption
                // figure below.
                var levelInfo = typeInfo.GetLevelInfo(1);
                // Units with SupportParameters are strategists and get a current-to-maximum layout
                // per kind instead of the plain attack string.
                if (typeInfo.SupportParameters != null)
                {
                    StrategistInfo.Set(string.Format("{0} {1}", _type.Name, Localizer.Instance.Localize("forms-unitInfo-strikeGroupInfo")));
                    ShowStrategist.Set(true);
                    StrategistUnitsCapacity.Set(string.Format("{0} {1}", typeInfo.SupportParameters.Capacity, Localizer.Instance.Localize("forms-unitInfo-strategistBonusMeasures")));
                    // Each support type becomes an item carrying the bonus this strategist gives
                    // to that type.
                    StrategistGroup.Set(user.Troops.GetStrategySupportTypes(_type).Select(j =>
                    {
                        var item = new RelatedObjItemContext();
                        item.Set(j, user.Troops.GetStrategySupportBonus(_type, (TroopsTypeId)j.Id));
                        return item;
                    }));
                    SimpleAttackVisibility.Set(typeInfo.KindId == TroopsKindId.Defensive);
                    var strategistBonus = typeInfo.SupportParameters;
                    var attackUnitTypeBonus = strategistBonus.MaxAttack;
                    var defence = strategistBonus.MaxDefence;
                    var reconUnitTypeBonus = strategistBonus.MaxIntelligence;
                    // Each kind shows its maximum bonus on the stat it boosts: attack for
                    // attacking, all four defences for defensive, the recon value for recon.
                    switch (typeInfo.KindId)
                    {
                        case TroopsKindId.Attacking:
                            Attack.SetLocalizedValue("forms-unitInfo-strategistParameterValue", currentAttackPower, currentAttackPower + attackUnitTypeBonus);
                            StrategistMaxBonus.Set(string.Format("+{0} {1}", attackUnitTypeBonus, Localizer.Instance.Localize("forms-unitInfo-strategistBonusAttackType")));
                            SetUnitDefence(levelInfo);
                            break;
                        case TroopsKindId.Defensive:
                            // Example: a level defence of 100 with 0.17 total bonus gives 117,
                            // shown as 117 up to 117 + defBonusGroup.
                            double defBonusGroup = defence;
                            Attack.Set(currentAttackPower);
                            // A flat building defence replaces the strategist defence range, and
                            // then no maximum bonus text is set.
                            if (isDefBuilding)
                            {
                                SetBuildingDefence();
                            }
                            else
                            {
                                SetDefValue(DefFromInfantry, GetDefValue(levelInfo, TroopsGroupId.Infantry, _defenceBonusGemInf), defBonusGroup);
                                SetDefValue(DefFromArmored, GetDefValue(levelInfo, TroopsGroupId.Armoured, _defenceBonusGemArm), defBonusGroup);
                                SetDefValue(DefFromArtillery, GetDefValue(levelInfo, TroopsGroupId.Artillery, _defenceBonusGemArt), defBonusGroup);
                                SetDefValue(DefFromAir, GetDefValue(levelInfo, TroopsGroupId.Aerospace, _defenceBonusGemAir), defBonusGroup);
                                StrategistMaxBonus.SetWithFormat("+{0} {1}", defBonusGroup, Localizer.Instance.Localize("forms-unitInfo-strategistBonusDefenseType"));
                            }
                            break;
                        case TroopsKindId.Recon:
                            // The fourth Defense entry is what this code shows as the recon value,
                            // both here and in the attack progress bar.
                            var reconMaxWithBonus = reconUnitTypeBonus + levelInfo.BattleParameters.Defense[3].Defense;
                            Attack.SetLocalizedValue("forms-unitInfo-strategistParameterValue",
                                levelInfo.BattleParameters.Defense[3].Defense, reconMaxWithBonus);
                            StrategistMaxBonus.Set(string.Format("+{0} {1}", reconUnitTypeBonus, Localizer.Instance.Localize("forms-unitInfo-strategistBonusReconType")));
                            SetDefence(isDefBuilding, levelInfo);
                            break;
                    }
                }
                else
                {
                    ShowStrategist.Set(false);
                    SimpleAttackVisibility.Set(true);
                    // A zero attack power is read as a recon-style unit and shows the recon string
                    // instead of the attack string.
                    Attack.Set(!currentAttackPower.Equals(0d) ? TroopsHelper.GetAttackString(user, _type, _troopsOwnerType, false, _mutantType) : TroopsHelper.GetReconString(user, _type, _mutantType, _troopsOwnerType));
                    SetDefence(isDefBuilding, levelInfo);
                }
                
                // Training time is shown only for the default source, the player's own troops and
                // regular troop categories.
                ShowTrainingTime.Set(source == UnitInfoContext.UnitSource.Default && _troopsOwnerType == TroopsOwnerType.Own && TroopsItemHelper.GetTroopType(_type.Id) == TroopCategory.Regular);
                // Also sets _consumption, which SetAllProgresses reads right after.
                SetUnitNonBattleParameters(user, levelInfo);
            }
            else
            {
                // Robots and buildings show zero attack; only defence and progress bars are filled
                // for them.
                IsRobot.Set(true);
                Attack.Set(0);
                SetDefence(isDefBuilding, _type.TroopsInfo.GetLevelInfo(1));
            }

            // Bars use the regular type even for mutants, so a mutant shows its base type's bar
            // lengths.
            SetAllProgresses(_type);
        }

        private void SetDefence(bool isDefBuilding, TroopsLevelInfo levelInfo)
        {
            if (isDefBuilding)
            {
                SetBuildingDefence();
            }
            else
            {
                SetUnitDefence(levelInfo);
            }
        }

        /// <summary>
        /// Shows the current value and the current value plus the strategist maximum through one
        /// localized template.
        /// </summary>
        private static void SetDefValue(StringProperty property, double currValue, double maxValue)
        {
            property.SetLocalizedValue("forms-unitInfo-strategistParameterValue", currValue, currValue + maxValue);
        }

        private void SetUnitNonBattleParameters(UserReadContext user, TroopsLevelInfo levelInfo)
        {
            Speed.Set(GetSpeedString(user, levelInfo, _type.Id));
            Capacity.Set(GetCapacityString(user, levelInfo));
            Consumption.Set(GetConsumptionString(user, levelInfo));
            TrainingTime.Set(TroopsHelper.GetTrainingTimeString(user, _type.Id, UnitTrainingTime, _troopsOwnerType));
        }

        /// <summary>
        /// Writes the same flat points into all four defence fields; does nothing when no building
        /// defence exists.
        /// </summary>
        private void SetBuildingDefence()
        {
            if (_buildingLevelInfo == null || !_buildingLevelInfo.DefenceBonusPoints.HasValue)
            {
                return;
            }
            var defValue = _buildingLevelInfo.DefenceBonusPoints.Value.ToString();
            DefFromInfantry.Set(defValue);
            DefFromArmored.Set(defValue);
            DefFromArtillery.Set(defValue);
            DefFromAir.Set(defValue);
        }

        /// <summary>
        /// Each group combines the shared upgrade and defence bonuses with that group's own gem
        /// bonus.
        /// </summary>
        private void SetUnitDefence(TroopsLevelInfo lecvelinfo)
        {
            DefFromInfantry.Set(GeExtendedDefenceValue(lecvelinfo, TroopsGroupId.Infantry, _defenceBonusGemInf));
            DefFromArmored.Set(GeExtendedDefenceValue(lecvelinfo, TroopsGroupId.Armoured, _defenceBonusGemArm));
            DefFromArtillery.Set(GeExtendedDefenceValue(lecvelinfo, TroopsGroupId.Artillery, _defenceBonusGemArt));
            DefFromAir.Set(GeExtendedDefenceValue(lecvelinfo, TroopsGroupId.Aerospace, _defenceBonusGemAir));
        }

        private string GeExtendedDefenceValue(TroopsLevelInfo lecvelinfo, TroopsGroupId groupId, double gemBonus)
        {
            var value = lecvelinfo.BattleParameters.GetDefence(groupId);
            // Example: base 100, bonuses 0.1 + 0.05 + 0.02 give 117, rendered as "117 (100 + 17)"
            // by GetParamterString for own troops.
            return GetParamterString(Math.Round((value + (_upgradeBonus + _defenceBonus + gemBonus) * value), 2), Math.Round(value, 2));
        }

        /// <summary>
        /// Same formula as GeExtendedDefenceValue but returns the number, for the strategist range
        /// display.
        /// </summary>
        private double GetDefValue(TroopsLevelInfo levelInfo, TroopsGroupId groupId, double gemBonus)
        {
            var value = levelInfo.BattleParameters.GetDefence(groupId);
            return Math.Round(value + (_upgradeBonus + _defenceBonus + gemBonus) * value, 2);
        }

        private string GetCapacityString(UserReadContext user, TroopsLevelInfo levelInfo)
        {
            var baseValue = levelInfo.ResourcesCapacity;
            // VIP capacity percent applied to the base; for example base 200 with 10 percent gives
            // a bonus of 20.
            var bonusValue = user.Vip.GetCapacityBonus() / 100.0 * baseValue;
            var fullValue = baseValue + bonusValue;
            if (_troopsOwnerType == TroopsOwnerType.Own)
            {
                // Own troops with a positive bonus show "220 (200 + 20)"; otherwise just the base
                // in invariant culture.
                return bonusValue > 0 ? string.Format("{0} ({1} + {2})", fullValue, baseValue, bonusValue) : baseValue.ToString(CultureInfo.InvariantCulture);
            }
            // Troops that are not the player's own never reveal the bonus part.
            return string.Format("{0} + ??", baseValue);
        }

        private string GetSpeedString(UserReadContext user, TroopsLevelInfo levelInfo, int sot)
        {
            var actualSpeedBonus = 0.0;
            var fullValue = 0.0;
            // Skill bonuses come back keyed by type id; a missing entry or null result leaves the
            // skill part at 0.
            var skillBonuses = user.Skills.GetTroopsMovementSpeedBonus(new List<int> { sot });
            if (skillBonuses != null)
            {
                skillBonuses.TryGetValue(sot, out actualSpeedBonus);
            }
            var skillBonus = actualSpeedBonus + user.Vip.GetSpeedBonus();
            var baseValue = levelInfo.Speed;
            if (_troopsOwnerType == TroopsOwnerType.Own)
            {
                // Percent bonuses add to 100; skill 10 plus VIP 5 on base 100 gives 115, shown as
                // "115 (100 + 15)". For other owners fullValue stays 0.
                fullValue = Math.Round((100d + skillBonus) / 100 * baseValue, 2);
            }
            return GetParamterString(fullValue, baseValue) + " " + Localizer.Instance.Localize("forms-unitInfo-speedKmHour");
        }

        private string GetConsumptionString(UserReadContext user, TroopsLevelInfo levelInfo)
        {
            // Abs makes the base positive whatever the sign stored for the money cost.
            var baseValue = Math.Abs(levelInfo.Resources.Money);
            // Consumption is asked for a single unit of the exact type, mutant included.
            _consumption = user.Troops.GetTroopsConsumption(new Troops(_mutantType == null ? _type.Id : _mutantType.Id, 1));
            // Reverse formatting shows a reduction, for example base 10 and consumption 8 give "8
            // (10 - 2)".
            return (_troopsOwnerType == TroopsOwnerType.Own ? GetParamterString(_consumption, baseValue, true) : _consumption.ToString(CultureInfo.InvariantCulture)) + " " + Localizer.Instance.Localize("forms-unitInfo-meatPerHour");
        }

        private void SetAllProgresses(SceneObjectType sot)
        {
            var troopsTypeInfo = sot.TroopsInfo;
            // Always the first level, independent of the bonuses used in the text fields.
            var levelInfo = troopsTypeInfo.LevelInfos[0];

            var attack = GetProgressValue(troopsTypeInfo.KindId != TroopsKindId.Recon ? levelInfo.BattleParameters.Attack : levelInfo.BattleParameters.Defense[3].Defense, MaxAttackProgress);
            var infantryDef = GetProgressValue(levelInfo.BattleParameters.GetDefence(TroopsGroupId.Infantry), MaxDefenceProgress);
            var armoredDef = GetProgressValue(levelInfo.BattleParameters.GetDefence(TroopsGroupId.Armoured), MaxDefenceProgress);
            var artilleryDef = GetProgressValue(levelInfo.BattleParameters.GetDefence(TroopsGroupId.Artillery), MaxDefenceProgress);
            var aerospaceDef = GetProgressValue(levelInfo.BattleParameters.GetDefence(TroopsGroupId.Aerospace), MaxDefenceProgress);

            var speed = GetProgressValue(levelInfo.Speed, MaxUnitSpeedProgress);
            // Values under 0.01 are lifted by 0.01, so 0.004 becomes 0.014; the same rule applies
            // to capacity, cost and training time.
            speed = speed < 0.01 ? speed + 0.01 : speed;
            var capacity = GetProgressValue(levelInfo.ResourcesCapacity, MaxUnitCapacityProgress);
            capacity = capacity < 0.01 ? capacity + 0.01 : capacity;
            var cost = GetProgressValue(_consumption, MaxUnitMaintenanceProgress);
            cost = cost < 0.01 ? cost + 0.01 : cost;
            // Training time uses a plain ratio without the log term; 6500 gives 0.5.
            var trainingTime = UnitTrainingTime / MaxTrainingTimeProgress;
            trainingTime = trainingTime < 0.01 ? trainingTime + 0.01 : trainingTime;

            SetProgresses(attack, infantryDef, armoredDef, artilleryDef, aerospaceDef, speed, capacity, cost, trainingTime);
        }

        private void SetProgresses(double attack, double infDef, double armDef, double artDef, double aeroDef, double speed, double capacity, double cost, double trainingTime)
        {
            AttackProgress.Set(attack);
            DefInfProgress.Set(infDef);
            DefArmProgress.Set(armDef);
            DefArtProgress.Set(artDef);
            DefAirProgress.Set(aeroDef);
            SpeedProgress.Set(speed);
            CapacityProgress.Set(capacity);
            ConsumptionProgress.Set(cost);
            TrainingTimeProgress.Set(trainingTime);
        }

        /// <summary>
        /// Blends 80 percent linear ratio with 20 percent log ratio. Example: 200 against 2000
        /// gives 0.08 + 0.2 × 2.301 / 3.301 ≈ 0.219. Inputs above the maximum exceed 1, and for
        /// inputs below 1 the log term turns negative.
        /// </summary>
        private static double GetProgressValue(double initValue, double maxValue)
        {
            var maxLog = Math.Log10(maxValue);
            return (initValue / maxValue) * 0.8 + Math.Log10(initValue) / maxLog * (1 - 0.8);
        }

        /// <summary>
        /// Foreigh owners see only the base followed by "+ ??", except robots, which show the full
        /// value. Otherwise a difference larger than double.Epsilon is spelled out, and equal
        /// values show the base alone.
        /// </summary>
        private string GetParamterString(double fullValue, double baseValue, bool reverse = false)
        {
            if (_troopsOwnerType == TroopsOwnerType.Foreigh)
            {
                return IsRobot.Value ? string.Format("{0}", fullValue) : string.Format("{0} + ??", baseValue);
            }
            if (!reverse)
            {
                return Math.Abs(fullValue - baseValue) > double.Epsilon ? string.Format("{0} ({1} + {2})", fullValue, baseValue, Math.Round((fullValue - baseValue), 2)) : string.Format("{0}", baseValue);
            }
            // Used for costs where the full value is below the base, so the difference is written
            // as a subtraction.
            return Math.Abs(baseValue - fullValue) > double.Epsilon ? string.Format("{0} ({1} - {2})", fullValue, baseValue, Math.Round((baseValue - fullValue), 2)) : string.Format("{0}", baseValue);
        }
    }
}
