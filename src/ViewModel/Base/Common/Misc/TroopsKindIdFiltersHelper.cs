/*
 * Filters, orders and picks troops for sending, keyed by scene object type id.
 * FilterAndOrderTroops sorts ids by a battle parameter: attack for robbery or occupation, top
 * defence for reinforcement, plus any strategy bonus. It then either keeps one kind or
 * stable-sorts by a kind priority chosen by the order. GetComsumptionSuitableTroops walks that
 * order and takes whole or partial stacks until a consumption limit is reached. The remaining
 * methods check which kinds a selection holds and open warning dialogs before an attack.
 */
using Assets.Dependencies.Utility;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsKindIdFiltersHelper
    {
        /// <summary>
        /// Id and count pair that carries one stack from the ordered id list into the consumption
        /// walk.
        /// </summary>
        private class Troop
        {
            public int Id;
            public long Count;
        }
        /// <summary>
        /// Comparer over sot ids used by OrderTroops. Ties on battle parameter and then group id
        /// are broken by the larger sot id first, so two distinct ids never compare equal.
        /// </summary>
        public class CompareTroopsByGroupIdAndBattleParametr : IComparer<int>
        {
            private readonly UserReadContext _user;
            private readonly Dictionary<int, long> _troops;
            private readonly TroopsOrderId _orderId;

            public CompareTroopsByGroupIdAndBattleParametr(UserReadContext user, Dictionary<int, long> troops, TroopsOrderId orderId)
            {
                _user = user;
                _troops = troops;
                _orderId = orderId;
            }

            public int Compare(int firstSotId, int secondSotId)
            {
                var firstSot = firstSotId.GetObjectType();
                var secondSot = secondSotId.GetObjectType();
                // The parameter is recomputed on every comparison, including the strategy bonus
                // lookups over _troops.
                var firstParameter = GetBattleParameter(_user, _orderId, firstSot, _troops);
                var secondParameter = GetBattleParameter(_user, _orderId, secondSot, _troops);

                // Sorts descending by battle parameter; equal parameters fall through to group id.
                var parameterGreater = secondParameter.CompareTo(firstParameter);
                if (parameterGreater != 0)
                    return parameterGreater;

                var firstGroupId = (int) firstSot.TroopsInfo.GroupId;
                var secondGroupId = (int) secondSot.TroopsInfo.GroupId;
                // Larger group id sorts first.
                var groupIdGreater = secondGroupId - firstGroupId;
                if (groupIdGreater != 0)
                    return groupIdGreater;

                return secondSotId - firstSotId;
            }
        }

        /// <summary>
        /// Orders sot ids by the position of their kind in _kindIds, with a lower position first.
        /// With AttackingTroopsSelectionOrder, for example, Attacking precedes Defensive, which
        /// precedes Recon.
        /// </summary>
        public class CompareTroopsByKindId : IComparer<int>
        {
            private readonly TroopsKindId[] _kindIds;

            public CompareTroopsByKindId(TroopsKindId[] kindIds)
            {
                _kindIds = kindIds;
            }

            public int Compare(int firstSotId, int secondSotId)
            {
                var firstSot = firstSotId.GetObjectType();
                var secondSot = secondSotId.GetObjectType();

                var firstKindId = firstSot.TroopsInfo.KindId;
                var secondKindId = secondSot.TroopsInfo.KindId;

                var firstIndex = _kindIds.IndexOf(firstKindId);
                var secondIndex = _kindIds.IndexOf(secondKindId);

                return firstIndex - secondIndex;
            }
        }

        /// <summary>
        /// Kind priority for robbery and occupation, returned by GetTropsSelectionOrder.
        /// </summary>
        private static readonly TroopsKindId[] AttackingTroopsSelectionOrder = new[]
            {
                TroopsKindId.Attacking,
                TroopsKindId.Defensive,
                TroopsKindId.Recon
            };

        /// <summary>
        /// Kind priority for reinforcement, returned by GetTropsSelectionOrder.
        /// </summary>
        private static readonly TroopsKindId[] DefensiveTroopsSelectionOrder = new[]
            {
                TroopsKindId.Defensive,
                TroopsKindId.Attacking,
                TroopsKindId.Recon
            };

        /// <summary>
        /// Null or empty gives false. All counts as present for any non-empty dictionary.
        /// </summary>
        public static bool CheckToopsTypeExistance(Dictionary<int, long> troops, TroopsKindId troopsKindId)
        {
            if (troops == null || troops.Count == 0)
                return false;

            if (troopsKindId == TroopsKindId.All)
                return true;

            return troops.Any(t => t.Key.GetObjectType().TroopsInfo.KindId == troopsKindId);
        }

        /// <summary>
        /// Same as CheckToopsTypeExistance but without the All shortcut. Passing All is true only
        /// if some troop's KindId literally equals All.
        /// </summary>
        public static bool CheckSelectedTroopsKind(this Dictionary<int, long> troops, TroopsKindId kindId)
        {
            if (troops == null || troops.Count == 0)
                return false;

            return troops.Any(t => t.Key.GetObjectType().TroopsInfo.KindId == kindId);
        }

        public static bool CheckSelectedTroopsKindForRecon(Dictionary<int, long> troops)
        {
            if (troops.Count == 0)
                return false;

            // An empty dictionary returns false rather than the vacuous true of All, so only a
            // non-empty, recon-only selection passes.
            return troops.All(t => t.Key.GetObjectType().TroopsInfo.KindId == TroopsKindId.Recon);
        }

        /// <summary>
        /// When considerBunkerOn is false, only items whose CheckBunkerMark(false) holds are
        /// considered. Returns false at the first considered item of the kind that is not entirely
        /// selected. Also returns false when no item of the kind is considered at all.
        /// </summary>
        public static bool CheckIfAllKindIdTroopsSelected(IEnumerable<TroopItemContext> troops, TroopsKindId troopsKindId, bool considerBunkerOn)
        {
            var hasTroopsOfKind = false;

            foreach (var troopContext in troops)
            {
                if (considerBunkerOn || troopContext.CheckBunkerMark(false))
                {
                    if (troopContext.CheckKindIdType(troopsKindId))
                    {
                        if (!troopContext.SendTroop.EntirelySelected)
                        {
                            return false;
                        }
                        hasTroopsOfKind = true;
                    }
                }
            }
            return hasTroopsOfKind;
        }

        private static bool CheckTroopKindId(SceneObjectType sot, TroopsKindId kindId)
        {
            // A null sot never matches, while All matches any non-null sot.
            if (sot == null)
                return false;

            if (kindId == TroopsKindId.All || sot.TroopsInfo.KindId == kindId)
                return true;

            return false;
        }

        private static IEnumerable<int> FilterTroopsByKindId(IEnumerable<int> orderedTroops, TroopsKindId kindId)
        {
            // All returns the sequence unchanged. Other kinds are filtered lazily, and ids whose
            // object type is null are dropped.
            if (kindId == TroopsKindId.All)
                return orderedTroops;

            return orderedTroops.Where(id => CheckTroopKindId(id.GetObjectType(), kindId));
        }

        /// <summary>
        /// Проверка у атакующих войск наличия оборонительных юнитов
        /// </summary>
        public static bool CheckDefenceSelectionForAttack(UserReadContext user, Troops allTroops, Action onOkAction)
        {
            // Defensive troops in an attack by a player below level 20 open a Cancel/Ok dialog.
            // The method returns false at once, and the send goes on only through onOkAction when
            // Ok is chosen. Level 20 and higher pass silently.
            if (CheckSelectedTroopsKind(allTroops.CountByType, TroopsKindId.Defensive) && user.Experience.Level < 20)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-troopsSending-warningMessage-deffenceTroopsToAttack"),
                                                     DialogResult.Cancel | DialogResult.Ok, false, result =>
                                                         {
                                                             if (result == DialogResult.Ok)
                                                             {
                                                                 onOkAction.Invoke();
                                                             }
                                                         });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверка у атакующих войск наличия юнитов разведчиков
        /// </summary>
        public static bool CheckReconSelectionForAttack(Troops allTroops)
        {
            // A recon-only selection gets an Ok-only notice and blocks the attack. Any mix with
            // other kinds passes.
            if (CheckSelectedTroopsKindForRecon(allTroops.CountByType))
            {
                AppViewModel.Dialogs.OpenMessageBox(
Localizer.Instance.Localize("forms-troopsSending-warningMessage-reconTroopsToAttack"), DialogResult.Ok);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null troops give null. For a specific kind, or for an order without a kind priority, the
        /// result is battle-parameter order filtered by kind. Only All with robbery, occupation or
        /// reinforcement is regrouped by kind priority.
        /// </summary>
        public static List<int> FilterAndOrderTroops(
            UserReadContext user,
            TroopsKindId kindId, Dictionary<int, long> troops, TroopsOrderId orderId)
        {
            if (troops == null)
                return null;

            var filters = GetTropsSelectionOrder(orderId);
            var orderedTroops = OrderTroops(user, troops, orderId);
            if (filters == null || kindId != TroopsKindId.All)
                return FilterTroopsByKindId(orderedTroops, kindId).ToList();

            // OrderBy is stable, so the battle-parameter order within one kind survives this sort.
            return orderedTroops.OrderBy(id => id, new CompareTroopsByKindId(filters)).ToList();
        }

        private static List<int> OrderTroops(UserReadContext user, Dictionary<int, long> troops, TroopsOrderId orderId)
        {
            // Copies the keys into a list so List.Sort can reorder them in place.
            var troopsIds = new List<int>(troops.Select(kvp => kvp.Key));
            troopsIds.Sort(new CompareTroopsByGroupIdAndBattleParametr(user, troops, orderId));

            return troopsIds;
        }

        public static Troops GetComsumptionSuitableTroops(
            UserReadContext user,
            TroopsKindId kindId, Dictionary<int, long> troops,
            double consumptionLimit, TroopsOrderId orderId)
        {
            double _;
            return GetComsumptionSuitableTroops(user, kindId, troops, consumptionLimit, orderId, out _);
        }

        public static Troops GetComsumptionSuitableTroops(
            UserReadContext user,
            TroopsKindId kindId, Dictionary<int, long> troops,
            double consumptionLimit, TroopsOrderId orderId, out double selectionConsumption)
        {
            // Stays -1 only when null is returned for an empty or null selection.
            selectionConsumption = -1;
            var troopsFiltered = FilterAndOrderTroops(user, kindId, troops, orderId);

            if (troopsFiltered == null || troopsFiltered.Count == 0)
                return null;

            // Counts are read back from the original dictionary, because the filtered list holds
            // only ids.
            var selectedTroops = troopsFiltered.Select(id => new Troop
                {
                    Id = id,
                    Count = troops[id]
                });
            return GetConsumptionAvailableTroops(selectedTroops, consumptionLimit, out selectionConsumption);
        }

        /// <summary>
        /// Adds whole stacks in order while the running consumption stays within maxLimit. A stack
        /// that would exceed it contributes floor((stack consumption - excess) / per-unit
        /// consumption), with the per-unit value rounded to 2 decimals. For example, with limit
        /// 100, 90 already selected and a stack of 10 needing 20: total 110, excess 10, per unit 2,
        /// so 5 units are added. The loop keeps going, so every later stack is still checked
        /// against the limit.
        /// </summary>
        private static Troops GetConsumptionAvailableTroops(
            IEnumerable<Troop> orderedTroops, double maxLimit, out double selectedConsumption)
        {
            var troops = new Troops();
            selectedConsumption = 0;
            foreach (var orderedTroop in orderedTroops)
            {
                var troopSot = orderedTroop.Id.GetObjectType();
                var count = orderedTroop.Count;
                // Consumption of the whole stack. The count is cast to int for the Troops
                // constructor.
                var requiredConsuption = GetConsumptionDouble(new Troops(troopSot.Id, (int)count));

                var consumption = Math.Abs(selectedConsumption + requiredConsuption);
                
                if (consumption > maxLimit)
                {
                    var cpo = Math.Round(requiredConsuption / count, 2);
                    var consumptionExceed = consumption - maxLimit;
                    var suitableConsumption = (Math.Abs(requiredConsuption) - consumptionExceed) / Math.Abs(cpo);
                    var value = Math.Floor(suitableConsumption);

                    troops.AddTroops(orderedTroop.Id, (long)value);
                    // The running total is recomputed from the partial count, so it uses rounded
                    // consumption rather than the exact remainder.
                    selectedConsumption += new Troops(troopSot.Id, (int)suitableConsumption).GetConsumptionDouble();
                }
                else
                {
                    selectedConsumption += requiredConsuption;
                    troops.AddTroops(orderedTroop.Id, count);
                }
            }

            return troops;
        }

        public static double GetConsumptionDouble(this Troops troops)
        {
            // Consumption is the Money part of the pure troop consumption, taken as a magnitude
            // and rounded to 2 decimals.
            return Math.Round(Math.Abs(NEventBase.CalculatePureTroopsConsumption(troops).Money), 2);
        }

        /// <summary>
        /// Uses level 1 stats only. A null sot or missing level 1 info gives 0. Orders other than
        /// robbery, occupation and reinforcement add only the strategy bonus.
        /// </summary>
        private static double GetBattleParameter(UserReadContext user, TroopsOrderId orderId, SceneObjectType sot, Dictionary<int, long> troops)
        {
            if (sot == null)
                return 0;

            var levelInfo = sot.TroopsInfo.GetLevelInfo(1);
            if (levelInfo == null)
                return 0;

            var res = 0d;

            if (sot.TroopsInfo.SupportParameters != null)
            {
                // The strategy bonus counts only support-group members that are actually present
                // in troops.
                var allSupportGroup = sot.TroopsInfo.SupportParameters.GetSupportedGroup(sot.TroopsInfo.KindId).ToList();
                var realSupportGroup = GetExistingStrategySupportGroup(allSupportGroup, troops);
                var maxStrategyBonus = user.Troops.GetStrategyMaxBonus(sot);
                res += TroopsItemHelper.GetStrategyBonus(user, realSupportGroup, sot, maxStrategyBonus);
            }

            switch (orderId)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    res += levelInfo.BattleParameters.Attack;
                    break;

                case TroopsOrderId.Reinforcement:
                    res += levelInfo.BattleParameters.GetTopDefence();
                    break;
            }

            return res;
        }

        /// <summary>
        /// Keeps the entries of allTroops whose key is in allSupportGroup. A null for either
        /// argument gives null.
        /// </summary>
        private static Dictionary<int, long> GetExistingStrategySupportGroup(List<int> allSupportGroup, Dictionary<int, long> allTroops)
        {
            if (allTroops == null || allSupportGroup == null)
                return null;

            var result = new Dictionary<int, long>();
            foreach (var sotGroup in allTroops)
            {
                if (allSupportGroup.Contains(sotGroup.Key))
                {
                    result.Add(sotGroup.Key, sotGroup.Value);
                }
            }

            return result;
        }

        private static TroopsKindId[] GetTropsSelectionOrder(TroopsOrderId orderId)
        {
            switch (orderId)
            {
                case TroopsOrderId.Robbery:
                case TroopsOrderId.Occupation:
                    return AttackingTroopsSelectionOrder;

                case TroopsOrderId.Reinforcement:
                    return DefensiveTroopsSelectionOrder;
            }
            // Null for any other order makes FilterAndOrderTroops skip the kind regrouping.
            return null;
        }

        /// <summary>
        /// Null troops give 0. Otherwise it returns the consumption of only the troops of kindId,
        /// with All meaning every troop.
        /// </summary>
        public static double GetSelectedKindIdConsumption(TroopsKindId kindId, Troops troops)
        {
            if (troops == null)
                return 0;

            var kindIdFilteredTroops = new Troops {CountByType = GetKindIdFilteredTroops(troops, kindId)};
            return kindIdFilteredTroops.GetConsumptionDouble();
        }

        private static Dictionary<int, long> GetKindIdFilteredTroops(Troops troops, TroopsKindId kindId)
        {
            if (troops == null)
                return null;

            if (kindId == TroopsKindId.All)
            {
                // Returns a copy, so the new Troops built by GetSelectedKindIdConsumption does not
                // share the caller's CountByType.
                return new Dictionary<int, long>(troops.CountByType);
            }

            var selectedTroops = new Dictionary<int, long>();
            foreach (var troopsCount in troops.CountByType)
            {
                var currentKindId = troopsCount.Key.GetObjectType().TroopsInfo.KindId;

                if (currentKindId == kindId)
                    selectedTroops.Add(troopsCount.Key, troopsCount.Value);
            }

            return selectedTroops;
        }
    }
}
