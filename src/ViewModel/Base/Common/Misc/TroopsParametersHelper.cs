/*
 * Static helpers that turn a player's chosen troops into display values for troop-sending forms:
 * travel time to a map target, march speed, summed attack, defense and intelligence, antigen,
 * consumption, carrying capacity and unit count. Travel time first finds the target's position
 * with GetTargetMapPos, which looks in user notes, location notes or the user's raids. It then
 * asks the user's unit model for a time span and applies the VIP raid speed bonus, but only for
 * raid locations. The summing methods call each item's SendTroop calculation before reading its
 * totals, so per-item values are refreshed as they are added up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;


namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsParametersHelper
    {
        /// <summary>
        /// A null or empty payload gives a zero time span, which GetTimeWithBonus returns unchanged
        /// because it is under a minute.
        /// </summary>
        public static string GetTroopsTime(UserReadContext user, TroopsPayload troopsPayload, MapObjectTypeId mapObjectType, long targetId, Action loadLocations)
        {
            // получаем данные о целевом объекте
            var targetMapPos = GetTargetMapPos(user, mapObjectType, targetId, loadLocations);

            // An unknown target, such as a location whose note is not loaded yet, shows "??". This
            // check runs before the user-position check, so an unplaced user with an unknown
            // target gets "??" rather than an exception.
            if (targetMapPos == null)
            {
                return "??";
            }

            if (user.MapPos == null)
            {
                throw new Exception("Current user has not been put on map");
            }

            // расчет времени в секундах, требуемого отправленным войскам для доставки в заданную точку
            var timeSpan = (troopsPayload != null) && !troopsPayload.Troops.IsEmpty
                ? user.Units.GetTimeSpan(troopsPayload, targetId, mapObjectType, user.MapPos, targetMapPos, true)
                : TimeSpan.Zero;

            // с учетом бонуса VIP
            var timeSpanWithBonus = GetTimeWithBonus(user, timeSpan, mapObjectType);

            return timeSpanWithBonus.GetDateTimeString(DateFormatModes.Short, false, true, false, false);
        }

        /// <summary>
        /// Shortens the time by the VIP raid speed percentage and never lets the result fall below
        /// one minute. For example, 300 s with a 20% bonus gives 300 − 300·20/100 = 240 s. With the
        /// same bonus, 70 s gives 56 s, which is raised to 60 s. Times under 60 s skip the bonus
        /// entirely.
        /// </summary>
        private static TimeSpan GetTimeWithBonus(UserReadContext user, TimeSpan time, MapObjectTypeId mapObjectType)
        {
            if (time.TotalSeconds < 60)
            {
                return time;
            }

            var bonus = mapObjectType == MapObjectTypeId.RaidLocation ? user.Vip.GetRaidSpeedBonus() : 0d;

            if (Math.Abs(bonus) <= Double.Epsilon)
            {
                return time;
            }

            // есть бонус скорости рейдов VIP уровня
            var bonusedTime = (int)((time.TotalSeconds) - (time.TotalSeconds) * bonus / 100);

            // The int cast keeps only whole seconds, so fractions of the original span are
            // dropped.
            return bonusedTime >= 60
                ? new TimeSpan(0, 0, bonusedTime)
                : new TimeSpan(0, 0, 60);
        }

        public static MapPos GetTargetMapPos(UserReadContext user, MapObjectTypeId mapObjectType, long targetId, Action loadLocations)
        {
            switch (mapObjectType)
            {
                case MapObjectTypeId.UserOrLocation:
                    // Non-negative ids are users. Negative ids are locations keyed by their
                    // absolute value, so −15 looks up location note 15.
                    if (targetId >= 0) // юзер
                    {
                        var targetUser = AppModel.UserNotes[targetId];
                        return targetUser != null ? targetUser.MapPos : null;
                    }
                    else // локация
                    {
                        var targetLocation = AppModel.LocationNotes[Math.Abs(targetId)];

                        if (targetLocation == null)
                        {
                            // A missing location starts the caller's load callback but still
                            // returns null, so the caller shows "??" until it asks again after
                            // loading.
                            if (loadLocations != null)
                            {
                                loadLocations();
                            }

                            return null;
                        }

                        return targetLocation.MapPos;
                    }
                case MapObjectTypeId.RaidLocation:
                    // Raid targets narrow the id to int, then take its absolute value as the key
                    // into the user's raids.
                    var raidLocation = user.Raids[Math.Abs((int)targetId)];
                    return raidLocation != null ? raidLocation.MapPos : null;
            }
            // Any other map object type has no position here.
            return null;
        }

        /// <summary>
        /// Speed comes from the unit model, with Double.MaxValue passed as the second argument. For
        /// raid targets it is then raised by the VIP bonus percentage, so 40 with a 10% bonus shows
        /// 44. The value is not rounded, and null or empty troops show 0.
        /// </summary>
        public static string GetSpeedString(UserReadContext user, MapObjectTypeId targetTypeId, Troops troops)
        {
            var bonus = targetTypeId == MapObjectTypeId.RaidLocation ? user.Vip.GetRaidSpeedBonus() : 0d;
            var roughSpeed = troops != null && troops.CountByType.Count > 0 ? user.Units.GetSpeed(troops, Double.MaxValue) : 0;
            var refinedSpeed = roughSpeed + roughSpeed * bonus / 100;
            return String.Format("{0} {1}", refinedSpeed, Localizer.Instance.Localize("forms-common-kmPerHour"));
        }

        /// <summary>
        /// Only items with a positive slider value are counted. Strategy troops add their current
        /// bonus to one stat, chosen by their kind. Speed is reported as that of the slowest
        /// selected troop.
        /// </summary>
        public static void CalculateTroopsInfo(UserReadContext user, IEnumerable<TroopItemContext> troopsList, out float attack, out float defense, out float speed, out float intelligence)
        {
            attack = 0;
            defense = 0;
            intelligence = 0;
            speed = 0;
            foreach (var troop in troopsList.Where(troop => troop.SendTroop.SliderSelectorValue.Value > 0))
            {
                troop.SendTroop.CalculateTroopInfo(user);
                attack += (float)(double)troop.SendTroop.TroopAttack;
                defense += (float)(double)troop.SendTroop.TroopDefense;
                intelligence += (float)(double)troop.SendTroop.TroopIntelligence;
                if (troop.TroopTypeIndex.Value == (int)TroopsItemHelper.TroopType.Strategy)
                {
                    float attackBonus;
                    float deffenseBonus;
                    float intelligenceBonus;
                    var kind = (TroopsKindId)troop.KindId.Value;
                    AddStrategyBonus(troop.StrategyTroop.CurrBonus, kind, out attackBonus, out deffenseBonus, out intelligenceBonus);
                    attack += attackBonus;
                    defense += deffenseBonus;
                    intelligence += intelligenceBonus;
                }

                // A speed of zero means "not set yet". The first troop's speed is always taken,
                // and after that only a lower speed replaces it. If a troop's speed is near zero,
                // the next troop's speed takes its place.
                if ((double)troop.SendTroop.TroopSpeed < speed || Math.Abs(speed) < 0.001)
                {
                    speed = (float)(double)troop.SendTroop.TroopSpeed;
                }
            }
        }

        /// <summary>
        /// Each troop type's power is multiplied by its total count. Own troops use the user's
        /// GetAttackPower, GetDefenderPower and GetReconPower. Other owners use the matching Pure
        /// methods. Intelligence grows only from Recon troops. Types without TroopsInfo are
        /// skipped, and a null TotalCount counts as zero.
        /// </summary>
        public static void GetBattleParameters(UserReadContext user,
            Dictionary<SceneObjectType, TroopsCount> troops,
            TroopsOwnerType ownerType,
            out double attack,
            out double deffense,
            out double intelligence)
        {
            attack = 0;
            deffense = 0;
            intelligence = 0;

            if (troops == null)
            {
                return;
            }

            foreach (var troop in troops.Where(t => t.Key.TroopsInfo != null))
            {
                var count = troop.Value.TotalCount ?? 0;

                if (ownerType == TroopsOwnerType.Own)
                {
                    attack += user.Troops.GetAttackPower(troop.Key) * count;
                    deffense += user.Troops.GetDefenderPower(troop.Key) * count;

                    if (troop.Key.TroopsInfo.KindId == TroopsKindId.Recon)
                    {
                        intelligence += user.Troops.GetReconPower(troop.Key) * count;
                    }
                }
                else
                {
                    attack += user.Troops.GetPureAttackPower(troop.Key) * count;
                    deffense += user.Troops.GetPureDefenderPower(troop.Key) * count;

                    if (troop.Key.TroopsInfo.KindId == TroopsKindId.Recon)
                    {
                        intelligence += user.Troops.GetPureReconPower(troop.Key) * count;
                    }
                }
            }
        }

        /// <summary>
        /// Puts val into exactly one output, chosen by kind. Any kind other than Attacking,
        /// Defensive or Recon leaves all three at zero.
        /// </summary>
        public static void AddStrategyBonus(double val, TroopsKindId kindId, out float attackBonus, out float defenseBonus, out float intelligenceBonus)
        {
            attackBonus = 0;
            defenseBonus = 0;
            intelligenceBonus = 0;

            switch (kindId)
            {
                case TroopsKindId.Attacking:
                    attackBonus = (float)val;
                    break;

                case TroopsKindId.Defensive:
                    defenseBonus = (float)val;
                    break;

                case TroopsKindId.Recon:
                    intelligenceBonus = (float)val;
                    break;
            }
        }

        public static float GetTroopsAntigen(UserReadContext user, IEnumerable<TroopItemContext> troopsCollection)
        {
            float antigen;
            // Keeps items whose input value is positive. CalculateTroopsAntigen also requires a
            // positive slider value, so an item counts only when both are above zero.
            var theCorn = troopsCollection.Where(t => t.SendTroop.InputSelectorValue.Value > 0);
            CalculateTroopsAntigen(user, theCorn, out antigen);
            return antigen;
        }

        public static void CalculateTroopsAntigen(UserReadContext user, IEnumerable<TroopItemContext> troopsList, out float antigen)
        {
            antigen = 0;
            foreach (var troop in troopsList.Where(troop => troop.SendTroop.SliderSelectorValue.Value > 0))
            {
                // Refreshes the item's antigen before its SelectedTroopsAntigen is read and added.
                troop.SendTroop.CalculateAntigenInfo(user);
                antigen += (float)(double)troop.SendTroop.SelectedTroopsAntigen;
            }
        }

        /// <summary>
        /// Antigen for a single unit of the given type, with bonuses, through the count overload.
        /// </summary>
        public static double GetSingleTroopAntigen(UserReadContext user, int typeId)
        {
            return GetSingleTroopAntigen(user, typeId, 1);
        }

        public static double GetSingleTroopAntigen(UserReadContext user, int typeId, long count)
        {
            return user.Troops.TroopsToAntigenWithBonuses(typeId, count);
        }

        public static double GetTroopsConsumption(Troops troops)
        {
            // Reports consumption as a size with no sign. The money part is rounded to two
            // decimals and made non-negative, so −12.346 becomes 12.35. Null troops give 0.
            return troops != null ? Math.Abs(Math.Round(NEventBase.CalculatePureTroopsConsumption(troops).Money, 2)) : 0;
        }

        public static double GetTotalResCapacity(UserReadContext user, Troops troops)
        {
            return troops != null ? user.Troops.GetResourceCapacity(troops) : 0;
        }

        /// <summary>
        /// The per-type counts go through the user's troop model. Null troops count as zero.
        /// </summary>
        public static int GetTotalTroopsAmount(UserReadContext user, Troops troops)
        {
            return troops != null ? user.Troops.GetTroopsAmount(troops.CountByType) : 0;
        }
    }
}
