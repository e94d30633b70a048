/*
 * Static helpers that turn troop scene-object types and a user's read context into comparisons,
 * power scores, upgrade-technology lookups, icon groups and display strings for the view layer. A
 * mutant type is first mapped to its regular counterpart before the upgrade technology is looked
 * up in StaticData, so it resolves to the same technology and level as its regular type. The power
 * and training-time strings pair a base value with the value after the user's bonuses, and the
 * private formatters at the end show the difference. No method keeps state; each reads
 * StaticData.Current, the user context or the Localizer when it is called.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Controls;

#endregion

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsHelper
    {
        public enum TroopsGroupIconId
        {
            Infantry,
            Artillery,
            Armoured,
            Aerospace,
            Robots,
            Bugs
        }

        /// <summary>
        /// Comparer-style result (negative, zero or positive): orders by pts1 against pts2 first,
        /// and only on a tie falls back to level-1 attack points for attacking troops or to the
        /// user's defender power otherwise. Example: pts 3 and 3, both attacking with attack points
        /// 10 and 12, gives -1.
        /// </summary>
        public static int CompareTroops(UserReadContext user,
            SceneObjectType first,
            SceneObjectType second,
            int pts1,
            int pts2)
        {
            TroopsTypeInfo firstInfo = first.TroopsInfo;
            TroopsTypeInfo secondInfo = second.TroopsInfo;
                        
            var result = pts1.CompareTo(pts2);
            if (result != 0) return result;
            
            // Only the first type's kind picks the tie-break, so the second type is expected to
            // have level-1 TroopsLevelInfo whenever the first is attacking.
            if (firstInfo.KindId == TroopsKindId.Attacking)
                return
                    firstInfo.GetLevelInfo<TroopsLevelInfo>(1).AttackPoints.CompareTo(secondInfo.GetLevelInfo<TroopsLevelInfo>(1).AttackPoints);

            return user.Troops.GetDefenderPower(first).CompareTo(user.Troops.GetDefenderPower(second));
        }

        /// <summary>
        /// Small fixed weight: Recon returns 1 outright; otherwise attacking kinds get 1 plus a
        /// group weight of 2 for infantry, 4 for armoured, 6 for artillery and 8 for aerospace,
        /// with both variants of each group counted alike. Example: attacking artillery gives 1 + 6
        /// = 7, and defensive infantry gives 2. Any other group, such as Robots, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static int CalculatePower(SceneObjectType type)
        {
            int result = 0;
            var troopsInfo = type.TroopsInfo;
            if (troopsInfo.KindId == TroopsKindId.Recon)
                return 1;

            if (troopsInfo.KindId == TroopsKindId.Attacking) result++;

            switch (troopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    result += 2;
                    break;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    result += 6;
                    break;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    result += 4;
                    break;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    result += 8;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }

        /// <summary>
        /// Appends the localized upgrade level to the type name; with no upgrade tech, or level 0,
        /// the level part is empty and the result keeps a trailing space after the name.
        /// </summary>
        public static string GetTroopNameString(UserReadContext user,
            SceneObjectType type)
        {
            SceneObject typeSceneObject = GetTroopTech(user, type);
            int level = typeSceneObject == null ? 0 : typeSceneObject.Level;
            string levelString = level == 0
                ? string.Empty
                : Localizer.Instance.Localize("forms-unitShop-level", level);
            return string.Format("{0} {1}", type.Name, levelString);
        }

        /// <summary>
        /// Returns the user's technology object that upgrades this troop, or null when StaticData
        /// has no upgrade mapping for it. Non-mutants, for which the mutant helper returns null,
        /// fall back through ?? to unitType itself.
        /// </summary>
        public static SceneObject GetTroopTech(UserReadContext user,
                                                      SceneObjectType unitType)
        {
            SceneObjectType regularUnitType = GetRegularTroopIfCurrentMuntant(unitType) ?? unitType;
                
            int techId;
            return StaticData.Current.TroopsUpgradeTechnologiesIds.TryGetValue(regularUnitType.Id, out techId)
                ? user.Technologies[techId]
                : null;
        }

        /// <summary>
        /// Same id resolution as GetTroopTech, but returns the static technology type instead of
        /// the user's instance, so no user context is needed.
        /// </summary>
        public static SceneObjectType GetTroopTechType(SceneObjectType unitType)
        {
            SceneObjectType regularUnitType = GetRegularTroopIfCurrentMuntant(unitType);

            int unitTypeId = regularUnitType != null ? regularUnitType.Id : unitType.Id;
            int techId;
            return StaticData.Current.TroopsUpgradeTechnologiesIds.TryGetValue(unitTypeId, out techId)
                ? StaticData.GetObjectType(techId)
                : null;
        }

        /// <summary>
        /// Returns the regular counterpart type for a mutant, and null both for non-mutants and for
        /// mutants whose ToRegular yields the same id. The cast treats unitType.Id as a
        /// TroopsTypeId value.
        /// </summary>
        public static SceneObjectType GetRegularTroopIfCurrentMuntant(SceneObjectType unitType)
        {
            SceneObjectType regularUnitType = null;
            TroopsTypeId curUnitType = (TroopsTypeId) unitType.Id;
            if(!curUnitType.IsMutant())
                return null;

            TroopsTypeId regularUnitTypeId = curUnitType.ToRegular();
            if (regularUnitTypeId != curUnitType)
            {
                regularUnitType = StaticData.GetObjectType((int)regularUnitTypeId);
            }

            return regularUnitType;
        }

        /// <summary>
        /// Id-only form of the rule above, with no scene-object type loaded: null means either not
        /// a mutant or no distinct regular id.
        /// </summary>
        public static TroopsTypeId? GetRegularTroopIfCurrentMutant(TroopsTypeId unitType)
        {
            if (!unitType.IsMutant())
                return null;

            TroopsTypeId regularUnitType = unitType.ToRegular();

            if (regularUnitType == unitType)
                return null;

            return regularUnitType;
        }

        /// <summary>
        /// Same pattern as the mutant overload, but gated on IsRed instead of IsMutant.
        /// </summary>
        public static TroopsTypeId? GetRegularTroopIfCurrentRed(TroopsTypeId unitType)
        {
            if (!unitType.IsRed())
                return null;

            TroopsTypeId regularUnitType = unitType.ToRegular();

            if (regularUnitType == unitType)
                return null;

            return regularUnitType;
        }

        /// <summary>
        /// Nullable so that a missing upgrade technology (null) stays distinct from a technology at
        /// level 0.
        /// </summary>
        public static int? GetTroopTechLevel(UserReadContext user,
            SceneObjectType unitType)
        {
            var sceneObject = GetTroopTech(user, unitType);
            if (sceneObject != null) return sceneObject.Level;
            return null;
        }

        /// <summary>
        /// Collapses each pair of group ids into one icon, and Robots into its own. Any other group
        /// falls back to the Infantry icon instead of throwing as CalculatePower does.
        /// </summary>
        public static TroopsGroupIconId GetTroopsGroupIconId(TroopsGroupId groupId)
        {
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return TroopsGroupIconId.Infantry;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return TroopsGroupIconId.Armoured;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return TroopsGroupIconId.Artillery;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    return TroopsGroupIconId.Aerospace;
                case TroopsGroupId.Robots:
                    return TroopsGroupIconId.Robots;
                default:
                    return TroopsGroupIconId.Infantry;
            }
        }

        /// <summary>
        /// Merges the troops carried by each unit that has a TroopsPayload into one new Troops.
        /// Units without a payload are skipped, and an empty input gives an empty Troops.
        /// </summary>
        public static Troops UnitsToTroops(IEnumerable<Unit> units)
        {
            var result = new Troops();

            foreach (var unit in units.Where(unit => unit.TroopsPayload != null))
            {
                result.AddTroops(unit.TroopsPayload.Troops);
            }

            return result;
        }

        /// <summary>
        /// Время обучения юнита с учетом бонусов, в виде строки.
        /// </summary>
        public static string GetTrainingTimeString(UserReadContext user, int sot, long unitTainingTime, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own)
        {
            // Both durations are read as seconds; the private overload prints the reduction only
            // when the bonus actually shortens the time.
            double trainingTimeWithBonuses = GetTrainingTimeWithBonuses(user, sot, unitTainingTime, troopsOwnerType);
            return GetTrainingTimeString(TimeSpan.FromSeconds(unitTainingTime), TimeSpan.FromSeconds(trainingTimeWithBonuses));
        }

        /// <summary>
        /// The user's per-type training bonus percent shortens the time proportionally, but only
        /// for Own troops. Other owners, and types without a bonus entry, get the base time back.
        /// Example: 600 s with a 25 percent bonus gives (100 - 25) / 100 * 600 = 450 s.
        /// </summary>
        public static double GetTrainingTimeWithBonuses(UserReadContext user, int sot, long unitTainingTime, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own)
        {
            double trainingPercent;
            double trainingTimeWithBonuses = unitTainingTime;

            if (troopsOwnerType == TroopsOwnerType.Own &&
                user.Experience.GetTroopsTrainingBonus().TryGetValue(sot, out trainingPercent))
            {
                trainingTimeWithBonuses = ((100.0 - trainingPercent)/100.0)*unitTainingTime;
            }
            return trainingTimeWithBonuses;
        }

        /// <summary>
        /// mutantType, when given, replaces regularType. Own troops get the base-plus-bonus
        /// breakdown; other owners see only the rounded pure power followed by "+ ??", and for them
        /// round has no effect.
        /// </summary>
        public static string GetAttackString(UserReadContext user, SceneObjectType regularType, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own, bool round = false,
            SceneObjectType mutantType = null)
        {
            var curType = mutantType ?? regularType;
            var pureBasePower = user.Troops.GetPureAttackPower(curType);
            var basePower = user.Troops.GetAttackPower(curType);
            return troopsOwnerType == TroopsOwnerType.Own
                ? GetString(pureBasePower, basePower, round)
                : string.Format("{0} + ??", Math.Round(pureBasePower));
        }

        /// <summary>
        /// Unlike the attack and recon strings, this always shows the bonus breakdown, whatever the
        /// owner.
        /// </summary>
        public static string GetDefenderString(UserReadContext user, SceneObjectType troopType, bool round = false)
        {
            var pureBasePower = user.Troops.GetPureDefenderPower(troopType);
            var basePower = user.Troops.GetDefenderPower(troopType);
            return GetString(pureBasePower, basePower, round);
        }

        /// <summary>
        /// Same owner split as GetAttackString, but with no round option, so GetString keeps two
        /// decimals.
        /// </summary>
        public static string GetReconString(UserReadContext user, SceneObjectType regularType, SceneObjectType mutantType = null, TroopsOwnerType troopsOwnerType = TroopsOwnerType.Own)
        {
            var curTye = mutantType ?? regularType;
            var pureBasePower = user.Troops.GetPureReconPower(curTye);
            var basePower = user.Troops.GetReconPower(curTye);
            return troopsOwnerType == TroopsOwnerType.Own
                ? GetString(pureBasePower, basePower)
                : string.Format("{0} + ??", Math.Round(pureBasePower));
        }

        /// <summary>
        /// Own troops use the power including bonuses and other owners the pure power. A kindId
        /// outside the three handled cases leaves the result at 0.
        /// </summary>
        public static double GetPower(UserReadContext user, SceneObjectType troopType, TroopsKindId kindId, TroopsOwnerType ownerType)
        {
            var isOwn = ownerType == TroopsOwnerType.Own;
            var power = 0.0;
            switch (kindId)
            {
                case TroopsKindId.Attacking:
                    power = !isOwn
                        ? user.Troops.GetPureAttackPower(troopType)
                        : user.Troops.GetAttackPower(troopType);
                    break;
                case TroopsKindId.Defensive:
                    power = !isOwn
                        ? user.Troops.GetPureDefenderPower(troopType)
                        : user.Troops.GetDefenderPower(troopType);
                    break;
                case TroopsKindId.Recon:
                    power = !isOwn
                        ? user.Troops.GetPureReconPower(troopType)
                        : user.Troops.GetReconPower(troopType);
                    break;
            }
            return power;
        }

        /// <summary>
        /// diff is how much the bonus saved. When there is no positive saving, or the base time is
        /// not positive, only the base time is shown; otherwise the output is "full (- saved)".
        /// Example: base 600 s and full 450 s print the formatted 450 s followed by "(- " and the
        /// formatted 150 s.
        /// </summary>
        private static string GetTrainingTimeString(TimeSpan baseTrainingTime, TimeSpan fullTrainingTime)
        {
            TimeSpan diff = baseTrainingTime - fullTrainingTime;
            if (diff.TotalSeconds <= double.Epsilon || baseTrainingTime.TotalSeconds <= 0)
            {
                return string.Format("{0}", FormatHelper.GetDateTimeString(baseTrainingTime, DateFormatModes.Full));
            }
            return string.Format("{0} (- {1})",
                FormatHelper.GetDateTimeString(fullTrainingTime, DateFormatModes.Full),
                FormatHelper.GetDateTimeString(diff, DateFormatModes.Full));
        }

        /// <summary>
        /// When the bonus differs from the base by at least 0.0001, prints "total (base + bonus)",
        /// rounded to 0 decimals if round is set and to 2 otherwise. Rounding is cancelled for
        /// bonuses under 1, which keeps a bonus such as 0.4 from printing as "+ 0". Otherwise only
        /// the total is printed, with 2 decimals. Example: base 10 and total 13.25 give "13.25 (10
        /// + 3.25)", or "13 (10 + 3)" with round set.
        /// </summary>
        private static string GetString(double baseValue, double valueWithBonus, bool round = false)
        {
            var abs = Math.Abs(valueWithBonus - baseValue);
            if (abs < 1) round = false;

            // The breakdown is formatted with the current culture, while the single value uses
            // InvariantCulture.
            return abs >= 0.0001
                ? string.Format("{0} ({1} + {2})",
                    Math.Round(valueWithBonus, round ? 0 : 2),
                    Math.Round(baseValue, round ? 0 : 2),
                    Math.Round(valueWithBonus - baseValue, round ? 0 : 2))
                : Math.Round(valueWithBonus, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
