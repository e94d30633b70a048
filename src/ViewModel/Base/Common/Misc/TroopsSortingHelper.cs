/*
 * Sorts a dictionary of troop types and counts into buckets, picks out the types that carry
 * support parameters, and sets or clears the amounts selected on troop item view contexts.
 * FillTroopsGroops and SortTroopsByKindId each create new output dictionaries and route every
 * entry by a field of the key's TroopsInfo. SortTroopsByKindId hands each entry to
 * DefineTroopKind, which also applies a kind filter. GetKindIdTroops chooses among three kind
 * contexts, and SelectKindIdTroops and UnSelectKindIdTroops act on each item's SendTroop. No state
 * is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

namespace Assets.ViewModel.Base.Common.Misc {
    public static class TroopsSortingHelper {
        public static void FillTroopsGroops(Dictionary<SceneObjectType, TroopsCount> troops,
            out Dictionary<SceneObjectType, TroopsCount> infantryList,
            out Dictionary<SceneObjectType, TroopsCount> armouredList,
            out Dictionary<SceneObjectType, TroopsCount> artilleryList,
            out Dictionary<SceneObjectType, TroopsCount> aerospaceList,
            out Dictionary<SceneObjectType, TroopsCount> robotsList) {
            // The outputs are created before the null check, so callers get five empty
            // dictionaries rather than null even when troops is null.
            infantryList = new Dictionary<SceneObjectType, TroopsCount>();
            armouredList = new Dictionary<SceneObjectType, TroopsCount>();
            artilleryList = new Dictionary<SceneObjectType, TroopsCount>();
            aerospaceList = new Dictionary<SceneObjectType, TroopsCount>();
            robotsList = new Dictionary<SceneObjectType, TroopsCount>();

            if (troops == null) return;

            foreach (var item in troops) {
                var groupType = item.Key.TroopsInfo.GroupId;
                // Each group and its paired "2" id share one bucket, while Robots has a single id.
                // An entry whose group id matches no case is dropped without notice.
                switch (groupType) {
                    case TroopsGroupId.Infantry:
                    case TroopsGroupId.Infantry2: {
                        if (!infantryList.ContainsKey(item.Key)) {
                            infantryList.Add(item.Key, item.Value);

                        } else {
                            infantryList[item.Key] += item.Value;
                        }
                        break;
                    }
                    case TroopsGroupId.Armoured:
                    case TroopsGroupId.Armoured2: {
                        if (!armouredList.ContainsKey(item.Key)) {
                            armouredList.Add(item.Key, item.Value);

                        } else {
                            armouredList[item.Key] += item.Value;
                        }
                        break;
                    }
                    case TroopsGroupId.Artillery:
                    case TroopsGroupId.Artillery2: {
                        if (!artilleryList.ContainsKey(item.Key)) {
                            artilleryList.Add(item.Key, item.Value);

                        } else {
                            artilleryList[item.Key] += item.Value;
                        }
                        break;
                    }
                    case TroopsGroupId.Aerospace:
                    case TroopsGroupId.Aerospace2: {
                        if (!aerospaceList.ContainsKey(item.Key)) {
                            aerospaceList.Add(item.Key, item.Value);

                        } else {
                            aerospaceList[item.Key] += item.Value;
                        }
                        break;
                    }
                    case TroopsGroupId.Robots: {
                        if (!robotsList.ContainsKey(item.Key)) {
                            robotsList.Add(item.Key, item.Value);

                        } else {
                            robotsList[item.Key] += item.Value;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike FillTroopsGroops, there is no null check, so troops must not be null or the
        /// foreach throws.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetStrategyTroops(Dictionary<SceneObjectType, TroopsCount> troops,
            out List<int> supportGroupList) {
            var strategicTroops = new Dictionary<SceneObjectType, TroopsCount>();
            supportGroupList = new List<int>();

            foreach (var item in troops) {
                var strategyParameters = item.Key.TroopsInfo.SupportParameters;
                // Types without SupportParameters are left out of both outputs.
                if (strategyParameters == null) continue;

                // Supported group ids from every included type are appended in iteration order,
                // and repeats across types are kept rather than merged.
                var supportGroups = strategyParameters.GetSupportedGroup(item.Key.TroopsInfo.KindId);
                supportGroupList.AddRange(supportGroups);
                strategicTroops.Add(item.Key, item.Value);
            }

            return strategicTroops;
        }

        /// <summary>
        /// Sets each item's selected amount to the limit's count for the item's Id, cast to int.
        /// troopsLimit must not be null.
        /// </summary>
        public static void SelectKindIdTroops(Contextes.Core.Collection<TroopItemContext> troopsCollection, Assets.Model.Base.Gameplay.Troops.Troops troopsLimit) {
            foreach (var troop in troopsCollection) {
                var id = troop.Id;
                // A troop missing from the limit is skipped and keeps its previous selection.
                if (!troopsLimit.CountByType.ContainsKey(id)) continue;
                // The ContainsKey check above guarantees that this indexer lookup finds the key.
                troop.SendTroop.SelectCustomTroopsAmount((int)troopsLimit.CountByType[id]);
            }
        }

        /// <summary>
        /// Clears the selection on every item in the collection, with no filter by kind or limit.
        /// </summary>
        public static void UnSelectKindIdTroops(Contextes.Core.Collection<TroopItemContext> troopsCollection) {
            foreach (var troop in troopsCollection) {
                troop.SendTroop.UnselectMaxTroopsAmount();
            }
        }

        /// <summary>
        /// A single kind returns that context's own sequence. Any other kind value concatenates
        /// attacking, defensive and recon in that order and copies them into a new list, so later
        /// changes to the contexts are not reflected in that result.
        /// </summary>
        public static IEnumerable<TroopItemContext> GetKindIdTroops(
            TroopsKindId kindId,
            TroopsKindIdContext attackingTroops,
            TroopsKindIdContext defensiveTroops,
            TroopsKindIdContext reconTroops) {
            switch (kindId) {
                case TroopsKindId.Attacking:
                    return attackingTroops.KindIdTroops;
                case TroopsKindId.Defensive:
                    return defensiveTroops.KindIdTroops;
                case TroopsKindId.Recon:
                    return reconTroops.KindIdTroops;
                default:
                    return attackingTroops.KindIdTroops.Concat(defensiveTroops.KindIdTroops).Concat(reconTroops.KindIdTroops).ToList();
            }
        }

        /// <summary>
        /// troops must not be null. A filter of All fills all three outputs, and a single kind
        /// fills only its own bucket and leaves the others empty. For example, filter Defensive
        /// with one attacking and two defensive types gives empty attacking, two defensive entries
        /// and empty recon.
        /// </summary>
        public static void SortTroopsByKindId(Dictionary<SceneObjectType, TroopsCount> troops,
            TroopsKindId filterKindId,
            out Dictionary<SceneObjectType, TroopsCount> attacking,
            out Dictionary<SceneObjectType, TroopsCount> defensive,
            out Dictionary<SceneObjectType, TroopsCount> recon) {
            attacking = new Dictionary<SceneObjectType, TroopsCount>();
            defensive = new Dictionary<SceneObjectType, TroopsCount>();
            recon = new Dictionary<SceneObjectType, TroopsCount>();

            foreach (var item in troops) {
                DefineTroopKind(item.Key, item.Value, filterKindId, attacking, defensive, recon);
            }
        }

        public static void DefineTroopKind(SceneObjectType troop,
            TroopsCount count,
            TroopsKindId filterKindId,
            Dictionary<SceneObjectType, TroopsCount> attacking,
            Dictionary<SceneObjectType, TroopsCount> defensive,
            Dictionary<SceneObjectType, TroopsCount> recon) {
            // A KindId outside these three cases adds the troop nowhere.
            switch (troop.TroopsInfo.KindId) {
                case TroopsKindId.Attacking:
                    if (filterKindId == TroopsKindId.All || filterKindId == TroopsKindId.Attacking) {
                        // Dictionary.Add throws if the troop is already present, so the same type
                        // must not be passed twice into the same target dictionaries.
                        attacking.Add(troop, count);
                    }
                    break;
                case TroopsKindId.Defensive:
                    if (filterKindId == TroopsKindId.All || filterKindId == TroopsKindId.Defensive) {
                        defensive.Add(troop, count);
                    }
                    break;
                case TroopsKindId.Recon:
                    if (filterKindId == TroopsKindId.All || filterKindId == TroopsKindId.Recon) {
                        recon.Add(troop, count);
                    }
                    break;
            }
        }
    }
}
