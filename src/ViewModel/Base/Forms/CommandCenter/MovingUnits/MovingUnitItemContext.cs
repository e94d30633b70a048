/*
 * Builds the view state for one row of the moving-units list from a Unit. Set copies the unit's
 * ids, takes the trading or troop branch by order index, and fills the avatar, direction text and
 * trading resources; it then sets the direction, order index, owner and move-progress contexts.
 * When a needed location note is missing, OnLoadLocations is raised so the owning list can fetch
 * locations and rebuild. OpenTroopsInfo later uses the stored ids to open a troops view filtered
 * to this unit, or shows a robbery warning instead.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Common.Localization;
using static Assets.Model.Base.Gameplay.Troops.TroopsFilterHelper;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
    public class MovingUnitItemContext : SimpleContext
    {
        public readonly AvatarExtendedContext TargetAvatarContext = new AvatarExtendedContext();
        public readonly UserNoteContext CurrUser = new UserNoteContext();
        public readonly UnitMoveProgressContext MoveProgress = new UnitMoveProgressContext();
        public readonly ResourcesContext TradingResources = new ResourcesContext();
        public readonly IntProperty UnitOrderIdIndex = new IntProperty();
        public readonly IntProperty DirectionTypeId = new IntProperty();
        public readonly BoolProperty IsCurrentUserATartget = new BoolProperty();
        public readonly StringProperty DirectionInfoText = new StringProperty();
        /// <summary>
        /// Ids and order are kept from the last Set so OpenTroopsInfo can build its filter without
        /// the unit list.
        /// </summary>
        private long _targetId;
        private long _ownerId;
        private long _unitId;
        private MapObjectTypeId _targetTypeId;
        /// <summary>
        /// _orderId is assigned only for non-trading units; trading rows keep the default, and
        /// OpenTroopsInfo returns early for them before reading it.
        /// </summary>
        private TroopsOrderId _orderId;
        private UnitOrderId _unitOrderId;
        private Unit _unit;
        public event Action OnLoadLocations;


        public void Set(UserReadContext user, Unit unit)
        {
            _unit = unit;
            _ownerId = unit.OwnerUserId;
            _targetId = unit.TargetUserId;
            _targetTypeId = unit.TargetTypeId;
            _unitId = unit.UnitId;
            UnitOrderId value = UnitHelper.GetUnitOrderIdIndex(unit);
            _unitOrderId = value;
            // Trading units show the other party and the carried resources; every other order goes
            // through SetTroopsUnitInfo.
            switch (value)
            {
                case UnitOrderId.Traiding:
                    var currentUserIsTradingUnitOwner = unit.OwnerUserId == AppModel.UserId;
                    // The avatar shows the other side of the trade: the owner sees the target, and
                    // anyone else sees the owner.
                    var targetId = currentUserIsTradingUnitOwner ? unit.TargetUserId : unit.OwnerUserId;
                    var userNote = AppModel.UserNotes[targetId];
                    if (userNote == null)
                    {
                        // A missing note returns from Set entirely, so direction, order index,
                        // owner and move progress below are not set for this row.
                        return;
                    }
                    TargetAvatarContext.Set(userNote);
                    // The localized text is a format string whose placeholder receives the other
                    // party's sector name.
                    DirectionInfoText.Set(string.Format(TroopsLocalizationHelper.GetTradingUnitInfoText(user, unit, currentUserIsTradingUnitOwner), userNote.SectorName));
                    TradingResources.Set(unit.TradingPayload.Resources);
                    break;

                default:
                    _orderId = unit.TroopsPayload.Order;
                    SetTroopsUnitInfo(user, unit, _unitOrderId);
                    break;
            }
            var unitDirectionType = UnitHelper.GetUnitDirectionType(unit);
            // True from GetUnitDirectionType maps to 0 and false to 1; it is the same bool
            // UnitMoveProgressContext stores as IsForwardDirection.
            DirectionTypeId.Set(unitDirectionType ? 0 : 1);
            UnitOrderIdIndex.Set((int) _unitOrderId);
            CurrUser.Set(unit.OwnerUserId);
            // MoveProgress.Set only stores the unit and resets two flags; its progress values come
            // from its own Refresh.
            MoveProgress.Set(unit);
            IsCurrentUserATartget.Set(UnitHelper.CheckIfCurrentUserIsATarrget(unit));
        }


        /// <summary>
        /// Returns this so the call can be chained right after construction.
        /// </summary>
        public MovingUnitItemContext AddOLoadLocationsHandler(Action handler)
        {
            OnLoadLocations += handler;
            return this;
        }
        
        private LocationNote GetMineLocationInfo(long targetId)
        {
            // Location targets arrive as negative TargetUserId values from SetTroopsUnitInfo, so
            // the absolute value is the note key: -42 looks up 42.
            var locationNote = AppModel.LocationNotes[Math.Abs(targetId)];
            if (locationNote != null)
                return locationNote;

            // On a miss, the subscribed handler is asked to load locations, and null is returned
            // now, so the row stays without target info until it is rebuilt.
            if (OnLoadLocations != null)
                OnLoadLocations();

            return null;
        }

        public void SetTroopsUnitInfo(UserReadContext user, Unit unit, UnitOrderId unitOrderId)
        {
            if(unit == null || unit.TroopsPayload == null)
                return;

            var title = string.Empty;
            var locationName = string.Empty;
            // The target type picks the data source: user notes for non-negative ids, location
            // notes for negative ids, and the user's raid list for raids; any other type leaves
            // title and name empty, so DirectionInfoText becomes an empty string.
            switch (unit.TargetTypeId)
            {
                case MapObjectTypeId.UserOrLocation:
                    if (unit.TargetUserId >= 0)
                    {
                        var currentUserIsCurrentUnitOwner = unit.OwnerUserId == AppModel.UserId;
                        // A target equal to the current user or 0 counts as reinforcement for the
                        // title choice.
                        var isReinforcement = (unit.TargetUserId == AppModel.UserId || unit.TargetUserId == 0);
                        var targetUserId = currentUserIsCurrentUnitOwner ? unit.TargetUserId : unit.OwnerUserId;
                        var userNote = AppModel.UserNotes[targetUserId];
                        if (userNote == null)
                            return;

                        TargetAvatarContext.Set(userNote);

                        locationName = userNote.SectorName;

                        title = TroopsLocalizationHelper.GetUserOrderIdTitle(unitOrderId, currentUserIsCurrentUnitOwner, isReinforcement);
                    }
                    else
                    {
                        var locationInfo = GetMineLocationInfo(unit.TargetUserId);
                        if (locationInfo == null)
                            return;

                        TargetAvatarContext.Set(locationInfo);

                        locationName = locationInfo.Name;

                        // Locations with TowerInfo get the emitter title; all others get the mine
                        // title.
                        title = locationInfo.TowerInfo != null ? 
                            TroopsLocalizationHelper.GetEmmiterLocationOrderIdTitle(unitOrderId) :
                            TroopsLocalizationHelper.GetMineLocationOrderIdTitle(unitOrderId);
                    }
                    break;

                case MapObjectTypeId.RaidLocation:
                    var raidLocation = user.Raids[unit.TargetUserId];
                    if(raidLocation == null)
                        return;

                    TargetAvatarContext.Set(raidLocation);
                    locationName = raidLocation.Type.Name;
                    title = TroopsLocalizationHelper.GetRaidLocationOrderIdTitle(unitOrderId);
                    break;
            }
            // title is a format string, and locationName fills its placeholder.
            DirectionInfoText.Set(string.Format(title, locationName));
        }

        public void OpenTroopsInfo()
        {
            // Trading rows have no troops info to open.
            if (_unitOrderId == UnitOrderId.Traiding)
                return;

            // A robbery by another user shows a warning instead of the troops form; the text
            // depends on whether the unit is already moving back.
            if (_ownerId != AppModel.UserId && _orderId == TroopsOrderId.Robbery)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    _unit.StateMovingBack != null
                        ? Localizer.Instance.Localize("forms-commandCenter-movingUnitsTab-robberyFromUserSectorWarning")
                        : Localizer.Instance.Localize("forms-commandCenter-movingUnitsTab-robberyToUserSectorWarning"),
                    DialogResult.Ok, false);
            }
            else
            {
                // Opens troops info filtered to this single moving unit by owner, target, unit id
                // and target type, with the dropdown filter turned off.
                AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
                {

                    FilterSettings = new FilterSettings
                    {
                        OwnerId = _ownerId,
                        TargetId = _targetId,
                        UnitId = _unitId,
                        MapObjTypeId = _targetTypeId
                    },
                    Filter = new Filter
                    {
                        CategoryFilter = TroopsFilterCategories.Moving,
                        KindIdfilter = TroopsKindId.All
                    },
                    OrderId = _orderId,
                    TurnOnDropDownFilter = false
                });
            }
        }

    }
}
