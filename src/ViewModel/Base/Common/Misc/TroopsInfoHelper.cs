/*
 * Provides stateless predicates and lookups for the troops information forms: which filter
 * categories let units be edited or sent, whether a bunker or squad holds units, which empty-list
 * text applies, and where a user, location or raid sits on the map. Several checks compare against
 * AppModel.UserId, so their results depend on the current app user. In GetSendButtonVisibility and
 * GetMapPos a negative id stands for a location and a non-negative one for a user.
 */
#region

using System.Collections.Generic;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;

#endregion

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsInfoHelper
    {
        /// <summary>
        /// The two categories counted as general views: all friendly units and all units in an
        /// emitter.
        /// </summary>
        public static readonly TroopsFilterCategories[] GeneralFilterCategories = { TroopsFilterCategories.AllFriendly, TroopsFilterCategories.AllUnitsInEmitter };

        /// <summary>
        /// True when the category is none of ThisUserInBunker, ThisUserAll or Moving and the owner
        /// is the non-zero current user. Any AllyUnit entry with a non-zero owner also gives true,
        /// whoever the owner is. Example: AllyUnit with another user's id gives true, while
        /// ThisUserInBunker with one's own id gives false.
        /// </summary>
        public static bool CheckIfUnitCompoundCanBeChanged(TroopsFilterCategories filterCategory, long? unitOwnerId)
        {
            return !(filterCategory == TroopsFilterCategories.ThisUserInBunker ||
                     filterCategory == TroopsFilterCategories.ThisUserAll ||
                     filterCategory == TroopsFilterCategories.Moving ||
                     !unitOwnerId.HasValue ||
                     (unitOwnerId == 0 || unitOwnerId != AppModel.UserId)) ||
                   ( filterCategory == TroopsFilterCategories.AllyUnit && 
                     unitOwnerId.HasValue && unitOwnerId != 0);
        }

        /// <summary>
        /// Shown for the bunker view, or when the target id is negative, meaning a location.
        /// </summary>
        public static bool GetSendButtonVisibility(TroopsFilterCategories filterCategory, long? unitTargetId)
        {
            return (filterCategory == TroopsFilterCategories.ThisUserInBunker || 
                    ((unitTargetId.HasValue) && (unitTargetId.Value < 0)));
        }

        /// <summary>
        /// Returns true when the user has at least one troops unit in this sector under the Bunker
        /// order, and false when there are none.
        /// </summary>
        public static bool CheckIfBunkerIsEmpty(UserReadContext user)
        {
            return user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker).Count != 0;
        }

        /// <summary>
        /// The emitter categories delegate to UnitHelper when a target id is present, and the
        /// bunker defers to the check above. Every other category, and an emitter category with a
        /// null target, returns true.
        /// </summary>
        public static bool CheckIsSquadEmpty(UserReadContext user, TroopsFilterCategories filter, long? targetId)
        {
            switch (filter)
            {
                case TroopsFilterCategories.AllUnitsInEmitter:
                case TroopsFilterCategories.AllyUnitInEmitter:
                    if (targetId != null) return UnitHelper.CheckUserSquadAmountInEmitter(user, targetId.Value);
                    break;
                case TroopsFilterCategories.ThisUserInBunker:
                    return CheckIfBunkerIsEmpty(user);
            }
            return true;
        }

        /// <summary>
        /// Filter index 0 maps to enum value 3, and every other index n maps to n - 1, so index 1
        /// gives value 0.
        /// </summary>
        public static TroopsKindId GetKindIdFilterIndex(int val)
        {
            return (TroopsKindId)(val != 0 ? val - 1 : 3);
        }

        public static bool GetTroopsInfoHeaderVisibility(TroopsFilterCategories filterCategory)
        {
            return filterCategory == TroopsFilterCategories.ThisUserInBunker ||
                   filterCategory == TroopsFilterCategories.AllyUnit ||
                   filterCategory == TroopsFilterCategories.AllyUnitInEmitter ||
                   filterCategory == TroopsFilterCategories.ThisUserInOtherSector ||
                   filterCategory == TroopsFilterCategories.Moving;
        }

        /// <summary>
        /// The checks run in order. With no totals and no losses it reports no army data. Empty
        /// totals give the intelligence or army message, depending on the order. Empty losses with
        /// no totals give the no-losses text. Anything else, including non-empty totals, falls
        /// through to the NoTroops text.
        /// </summary>
        public static string GetBattleResultEmptyText(Troops total, Troops looses, TroopsOrderId orderId)
        {
            if (total == null && looses == null)
                return Model.Base.Common.Localization.Localizer.Instance.Localize("forms-commandCenter-no_army_data");
            if (total != null && total.IsEmpty)
                return
                        Model.Base.Common.Localization.Localizer.Instance
                            .Localize(orderId == TroopsOrderId.Intelligence
                                ? "forms-commandCenter-no_intelligence"
                                : "forms-commandCenter-no_army");
            if (looses != null && looses.IsEmpty && total == null)
                return Model.Base.Common.Localization.Localizer.Instance.Localize("forms-commandCenter-no_losses");
            return Model.Base.Common.Localization.Localizer.Instance.Localize("forms-commandCenter-NoTroops");
        }

        /// <summary>
        /// For Selectable usage this returns a localization key chosen by the bunker category and
        /// by whether the kind filter is Recon. Other usage types take the text from
        /// TroopsLocalizationHelper for the category.
        /// </summary>
        public static string GetTroopslistEmptyText(TroopsUsageType troopsUsageType, TroopsFilterHelper.Filter filter)
        {
            if (troopsUsageType == TroopsUsageType.Selectable)
            {
                bool isIntelligence = filter.KindIdfilter == TroopsKindId.Recon;
                switch (filter.CategoryFilter)
                {
                    case TroopsFilterCategories.ThisUserInBunker:
                        return isIntelligence
                            ? "forms-troopsSending-noIntelligenceTroopsInBunkerToSend"
                            : "forms-troopsSending-noTroopsInBunkerToSend";
                    default:
                        return isIntelligence ? "forms-commandCenter-no_intelligence" : "forms-troopsSending-empty";
                }
            }
            return TroopsLocalizationHelper.GetEmptyListText(filter.CategoryFilter);
        }

        public static string GetBunkerTroopslistEmptyText(bool isIntelligence)
        {
            return isIntelligence ? Model.Base.Common.Localization.Localizer.Instance.Localize("forms-troopsSending-noIntelligenceTroopsInBunkerToSend")
                : Model.Base.Common.Localization.Localizer.Instance.Localize("forms-troopsSending-noTroopsInBunkerToSend"); 
        }
        
        /// <summary>
        /// True only for non-empty troops in which every troop type belongs to the Robots group;
        /// types that are not troops are skipped. Null or empty input gives false.
        /// </summary>
        public static bool CheckTroopsIsOnlyRobots(Troops troops)
        {
            if (troops == null || troops.IsEmpty)
                return false;
                        
            foreach (var typeId in troops.CountByType.Keys)
            {
                var type = StaticData.GetObjectType(typeId);
                if (type.IsTroop && type.TroopsInfo.GroupId != TroopsGroupId.Robots)
                   return false;   
            }
            return true; 
        }
        
        /// <summary>
        /// Combines the per-kind troops and mutation type with the usage type, owner type and
        /// bunker troops taken from the group parameters.
        /// </summary>
        public static TroopsKindIdContext.Params GetTroopKindIdParams(Dictionary<SceneObjectType, TroopsCount> troops, TroopsKindId kindId,
                                                    TroopsGroupIdContext.Params data, TroopMutationType troopMutationType)
        {
            return new TroopsKindIdContext.Params
            {
                Troops = troops,
                KindId = kindId,
                TroopsUsageType = data.TroopsUsageType,
                TroopsOwnerType = data.TroopsOwnerType,
                TroopMutationType = troopMutationType,
                BunkerTroops = data.BunkerTroops
            };
        }

        /// <summary>
        /// Negative UserOrLocation ids are looked up as location notes under their absolute value,
        /// and other ids as user notes. Raid locations come from the user's raids. Any other map
        /// object type, or a lookup that comes back null, gives null.
        /// </summary>
        public static MapPos GetMapPos(UserReadContext user, MapObjectTypeId mapObjTypeId, long id)
        {
            switch (mapObjTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (id < 0)
                    {
                        LocationNote location = AppModel.LocationNotes[System.Math.Abs(id)];
                        return location == null ? null : location.MapPos;
                    }
                    else
                    {
                        UserNote userNote = AppModel.UserNotes[id];
                        return userNote != null ? userNote.MapPos : null;
                    }
                case MapObjectTypeId.RaidLocation:
                    RaidLocation raid = user.Raids[id];
                    return raid != null ? raid.MapPos : null;
                default:
                    return null;
            }
        }
    }
}
