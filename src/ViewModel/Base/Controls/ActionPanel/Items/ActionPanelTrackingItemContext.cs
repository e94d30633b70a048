/*
 * Tracks one category of moving units for an action panel entry, chosen by the state given at
 * construction. Subscribe turns on refreshes for unit added, removed and state-change events and
 * for normalized refreshes, and it remembers the sector's command center. Refresh queries the
 * units that match the state, keeps the one with the least time left as the tracked unit, and sets
 * the badges and the order kind. It then calls RefreshOnNormalized, which updates the progress,
 * the time left and the available action. The click handlers resolve the tracked unit again and
 * act on the stored action to open forms, dialogs or popups, or to run cancel and return commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Forms.CommandCenter; 
using Assets.ViewModel.Base.Forms.BlackMarket; 
using Assets.ViewModel.Base.Forms.Boost; 

namespace Assets.ViewModel.Base.Controls.ActionPanel.Items
{
    public class ActionPanelTrackingItemContext: RefreshableContext
    {
        /// <summary>
        /// Chooses the unit filter used in Refresh and the badge scheme used in SetBadges. Its int
        /// value is published through State.
        /// </summary>
        public enum States
        {
            FromSector,
            ToSector,
            Enemies,
            Support
        }

        /// <summary>
        /// Published through UnitsFromSectorTypeId. ReinforcementAndAttack is only produced for
        /// FromSector, when some moving attack carries a troops order other than Reinforcement.
        /// </summary>
        public enum UnitsFromSectorConsistType
        {
            OnlyReinforcement,
            ReinforcementAndAttack
        }

        /// <summary>
        /// Stored as an int in ActionType and computed by GetActionType. OnBoostButtonClick reacts
        /// only to the two boost values.
        /// </summary>
        private enum ActionTypes
        {
            None,
            Cancel,
            BoostWithItems,
            BoostWithCrystals,
            Back,
        }

        /// <summary>
        /// Published through UnitOrder. Refresh chooses the value from the nearest unit's payload
        /// and its return state.
        /// </summary>
        private enum UnitOrders
        {
            Attack,
            Occupation,
            Intelligence,
            Reinforcement,
            TradingSupport,
            TroopsReturn
        }

        private readonly States _state;
        public readonly IntProperty State = new IntProperty();

        public readonly IntProperty ActionType = new IntProperty();
        /// <summary>
        /// Wraps ActionType with a cast, so assigning Action also updates the bound int property.
        /// </summary>
        private ActionTypes Action
        {
            get { return (ActionTypes)ActionType.Value; }
            set { ActionType.Set((int)value); }
        }

        public readonly BoolProperty NoUnits = new BoolProperty();

        public readonly IntProperty UnitOrder = new IntProperty();

        public readonly StringProperty Name = new StringProperty();

        public readonly StringProperty MainBadgeText = new StringProperty();

        public readonly StringProperty IntelligenceBadgeText = new StringProperty();

        public readonly StringProperty CaravansBadgeText = new StringProperty();

        public readonly IntProperty UnitsFromSectorTypeId = new IntProperty();

        public readonly FloatProperty Progress = new FloatProperty();

        public readonly StringProperty TimeLeft = new StringProperty();

        public readonly BoolProperty ShowButton = new BoolProperty();

        public readonly IntProperty BoostCost = new IntProperty();

        /// <summary>
        /// Rebuilt on every Refresh from _nearestUnit, even when that is null. The handlers resolve
        /// it against a fresh user read instead of holding the unit itself.
        /// </summary>
        private UserRef<Unit> _currentUnit;

        private UserRef<SceneObject> _commandCenterRef;

        /// <summary>
        /// Safety margin of 3 seconds. GetActionType only offers the forward-movement actions when
        /// arrival is more than this far ahead, and OnBackButtonClick subtracts it from the popup
        /// deadline.
        /// </summary>
        private readonly TimeSpan _safeEndTime = TimeSpan.FromSeconds(3);

        /// <summary>
        /// The unit picked by the last Refresh. RefreshOnNormalized passes it to GetActionType.
        /// </summary>
        private Unit _nearestUnit;

        
        /// <summary>
        /// The state is fixed for the object's lifetime. Each state maps to its own localized title
        /// key.
        /// </summary>
        public ActionPanelTrackingItemContext(States state)
        {
            _state = state;
            State.Set((int)_state);

            switch (_state)
            {
                case States.FromSector:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_FromSector");
                    break;
                case States.ToSector:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_ToSector");
                    break;
                case States.Enemies:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_Enemies");
                    break;
                case States.Support:
                    Name.SetLocalizedValue("controls-actionPanel-tracking-order_Supporters");
                    break;
            }
        }

        /// <summary>
        /// Fills every display field with fixed placeholder values without reading any user data.
        /// </summary>
        protected override void RefreshFake()
        {
            ActionType.Set((int)ActionTypes.None);
            Name.Set("Worker 1");
            MainBadgeText.Set(string.Empty);
            IntelligenceBadgeText.Set(string.Empty);
            CaravansBadgeText.Set(string.Empty);
            Progress.Set(0.5f);
            TimeLeft.Set("12м. 33с.");
            BoostCost.Set(1500);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized();

            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            // Takes the first command center building only. If there is none, _commandCenterRef
            // stays unassigned and OnCommandCenterOpenClick returns early.
            var commandCenter = user.Sector.GetBuildingsByType(Model.Base.Gameplay.Common.SceneObjectTypes.BuildingTypeId.BuildingIdCommandCenter).FirstOrDefault();
            if (commandCenter != null)
            {
                _commandCenterRef = new UserRef<SceneObject>(user, commandCenter);
            }
        }

        /// <summary>
        /// Updates the time-dependent fields of the tracked unit. When no unit is tracked, it
        /// clears progress and time and sets the action to None, but leaves ShowButton as it was.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_currentUnit.IsNull)
            {
                Progress.Set(0f);
                TimeLeft.Set(string.Empty);
                Action = ActionTypes.None;
            }
            else
            {
                var unit = _currentUnit.Get(user);
                // Unit progress runs from 0 to 100 and is scaled to 0..1. For example, 40 becomes
                // 0.4, and a missing value becomes 0.
                Progress.Set(unit.Progress == null ? 0f : unit.Progress.Value / 100f);
                TimeLeft.Set(unit.LeftTime == null ? string.Empty : FormatHelper.GetDateTimeString(unit.LeftTime.Value, DateFormatModes.Short, true, false, false, false));
                // The button shows while some time remains.
                ShowButton.Set(unit.LeftTime != null && unit.LeftTime.Value.TotalMilliseconds > 0);

                // The action is computed from _nearestUnit as cached by the last Refresh, not from
                // the unit just re-read.
                Action = GetActionType(user, _nearestUnit);

                if (Action == ActionTypes.BoostWithCrystals)
                {
                    // The crystal price is refreshed only while the action is BoostWithCrystals.
                    // In every other case BoostCost keeps its last value unless Refresh reset it.
                    BoostCost.Set((int) user.Shop.GetInstantUnitReturnPrice(_currentUnit.Get(user)).GoldMoney);
                }
            }
        } 

        /// <summary>
        /// Each state maps to an owner filter and a movement-state filter. Any is only the default
        /// before the switch.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            var unitFilterState = UnitFilterStateId.Any;
            var unitFilterOwner = UnitFilterOwnerId.Any;
            switch (_state)
            {
                case States.FromSector:
                    unitFilterState = UnitFilterStateId.Outgoing;
                    unitFilterOwner = UnitFilterOwnerId.ThisUser;
                    break;
                case States.ToSector:
                    unitFilterState = UnitFilterStateId.Incoming;
                    unitFilterOwner = UnitFilterOwnerId.ThisUser;
                    break;
                case States.Enemies:
                    unitFilterState = UnitFilterStateId.Moving;
                    unitFilterOwner = UnitFilterOwnerId.Enemy;
                    break;
                case States.Support:
                    unitFilterState = UnitFilterStateId.Incoming;
                    unitFilterOwner = UnitFilterOwnerId.Ally;
                    break;
            }

            // Enemy movements are queried with type filter Troops. All other states use no type
            // filter.
            var units = user.Units.GetUnits(_state == States.Enemies ? UnitFilterTypeId.Troops : UnitFilterTypeId.None, unitFilterState, unitFilterOwner, TroopsOrderId.All);

            // Finds the minimum LeftTime. Because the comparison is strict, the first of several
            // equal times is kept. For example, units with 5m, no time and 2m left select the 2m
            // unit.
            var leftTimeTracker = new TimeSpan();
            _nearestUnit = null;
            for (var index = 0; index < units.Count; index++)
            {
                var unit = units[index];
                if (unit == null || unit.LeftTime == null)
                {
                    continue;
                }
                // The first unit with a LeftTime seeds the minimum. Null units and units without a
                // LeftTime are skipped above.
                if ((_nearestUnit == null || unit.LeftTime < leftTimeTracker))
                {
                    leftTimeTracker = unit.LeftTime.Value;
                    _nearestUnit = unit;
                }
            }
            
            // Built even when no unit qualified, so the handlers see whatever IsNull reports for a
            // null unit.
            _currentUnit = new UserRef<Unit>(user, _nearestUnit);

            // SetBadges receives the full query result, including entries that the loop above
            // skipped.
            SetBadges(user, units);

            NoUnits.Set(_nearestUnit == null);

            // The cost is cleared when nothing is tracked or the tracked unit is this user's own
            // forward movement. Otherwise the previous cost stays until RefreshOnNormalized sets
            // it.
            if (_nearestUnit == null || (_nearestUnit.StateMovingForward != null && _nearestUnit.OwnerUserId == AppModel.UserId))
            {
                BoostCost.Set(0);
            }

            if (_nearestUnit != null)
            {
                // A trading payload takes precedence over a troops payload. A troops order not
                // listed in the switch leaves UnitOrder at its previous value.
                if (_nearestUnit.TradingPayload != null)
                {
                    UnitOrder.Set((int)UnitOrders.TradingSupport);
                }
                else if (_nearestUnit.TroopsPayload != null)
                {
                    // A unit moving back, or one whose order is Return, counts as a return
                    // whatever its original order was.
                    if (_nearestUnit.StateMovingBack != null
                        || _nearestUnit.TroopsPayload.Order == TroopsOrderId.Return)
                    {
                        UnitOrder.Set((int) UnitOrders.TroopsReturn);
                    }
                    else
                    {
                        switch (_nearestUnit.TroopsPayload.Order)
                        {
                            case TroopsOrderId.Robbery:
                                UnitOrder.Set((int)UnitOrders.Attack);
                                break;
                            case TroopsOrderId.Occupation:
                                UnitOrder.Set((int)UnitOrders.Occupation);
                                break;
                            case TroopsOrderId.Intelligence:
                                UnitOrder.Set((int)UnitOrders.Intelligence);
                                break;
                            case TroopsOrderId.Reinforcement:
                                UnitOrder.Set((int)UnitOrders.Reinforcement);
                                break;
                        }
                    }
                }

                // Called only when a unit was found. With no unit, the progress fields are not
                // reset by this Refresh.
                RefreshOnNormalized(user);
            }
        }

        /// <summary>
        /// Returns the action the panel offers for the nearest unit. Units that are being canceled,
        /// or are owned by another user, get None. Forward movements are checked before backward
        /// ones.
        /// </summary>
        private ActionTypes GetActionType(UserReadContext user, Unit nearestUnit)
        {
            if (nearestUnit == null)
            {
                return ActionTypes.None;
            }

            // Despite its name, this holds the arrival timestamp: forward first, then back. A
            // default DateTime when neither exists makes isCancel false.
            var leftTime = nearestUnit.StateMovingForward?.ArrivalTime ?? nearestUnit.StateMovingBack?.ArrivalTime ?? new DateTime();
            var isCanceling = nearestUnit.StateMovingForward?.Canceling ?? nearestUnit.StateMovingBack?.Canceling ?? false;

            // True only while arrival is more than 3 seconds away. A unit arriving in 2 seconds
            // gets no forward action.
            var isCancel = leftTime - AppModel.ServerTime.UtcNow > _safeEndTime;

            if (isCanceling || nearestUnit.OwnerUserId != AppModel.UserId)
            {
                return ActionTypes.None;
            }

            // Order of checks: Cancel needs the unit to be cancelable, departed within the
            // cancelation period, and not a trading unit restricted to item-only cancelation.
            // Otherwise a cancelable unit gets Back. A non-cancelable, non-trading unit gets
            // BoostWithItems only while CancelUnitEnabled is off, and every other case falls
            // through to None.
            if (nearestUnit.StateMovingForward != null && nearestUnit.OwnerUserId == AppModel.UserId && isCancel)
            {
                var isCancelable = user.Units.IsCancelable(nearestUnit.UnitId);
                var unitFeatures = AppModel.Settings.Features.Unit;

                var isTrading = nearestUnit.TradingPayload != null;
                // For example, with a 60-second cancelation period, a unit that departed 30
                // seconds ago is inside the period.
                var isIncludesCancelPeriod = AppModel.ServerTime.UtcNow - nearestUnit.StateMovingForward.DepartureTime < AppModel.Settings.Features.Unit.CancelationPeriod;
                var isCancelationForItemOnly = isTrading && unitFeatures.TradingCancelationForItemOnly;

                if (isCancelable)
                {
                    if (isIncludesCancelPeriod && !isCancelationForItemOnly)
                    {
                        return ActionTypes.Cancel;
                    }
                }

                if (isCancelable)
                {
                    return ActionTypes.Back;
                }

                if (!isTrading && !AppModel.Settings.Features.CancelUnitEnabled)
                {
                    return ActionTypes.BoostWithItems;
                }
            }
            else if (nearestUnit.StateMovingBack != null && !nearestUnit.StateMovingBack.Canceling && nearestUnit.TargetUserId != 0)
            {
                // For a unit moving back toward a nonzero target user: if the user has bought any
                // boost item type with a positive boost time, the action is BoostWithItems,
                // otherwise BoostWithCrystals.
                var boostsItems = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.BoostItems].Where(item => item.BoostData.TimeSeconds > 0);
                return boostsItems.Any(
                    itemType =>
                        user.BlackMarket.BoughtItems.FirstOrDefault(item => itemType.Id == (int) item.TypeId) != null)
                    ? ActionTypes.BoostWithItems
                    : ActionTypes.BoostWithCrystals;
            }

            return ActionTypes.None;
        }

        /// <summary>
        /// Sets the three badge texts and the composition type according to the state.
        /// </summary>
        private void SetBadges(UserReadContext user, ICollection<Unit> processedUnits)
        {
            switch (_state)
            {
                case States.FromSector:
                    var attackUnits = user.Units.GetMovingAttacks().ToList();
                    var unitsCountLimit = user.Technologies.GetMovingUnitCountLimit();
                    
                    // Shows the current count against the technology limit, for example 3 moving
                    // attacks with a limit of 5 gives "3/5".
                    MainBadgeText.Set(string.Format("{0}/{1}", attackUnits.Count, unitsCountLimit.AttackCount));
                    IntelligenceBadgeText.Set(string.Format("{0}/{1}", user.Units.GetMovingReconCount(), unitsCountLimit.ReconCount));
                    CaravansBadgeText.Set(string.Format("{0}/{1}", user.Units.GetMovingCaravansCount(), unitsCountLimit.CaravansCount));

                    // The composition is judged from the moving attacks only, not from the units
                    // processed by Refresh.
                    UnitsFromSectorTypeId.Set((int) GetUnitsConsistType(attackUnits));
                    break;
                case States.Support:
                    var reinforcement = user.Units.GetMovingReinforcementCount();
                    var foreignCaravan = user.Units.GetForeignCaravansCount();

                    // Counts of zero or below show no badge. Positive counts are formatted with
                    // the invariant culture so the digits do not depend on the locale.
                    MainBadgeText.Set(reinforcement <= 0 ? string.Empty : reinforcement.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    IntelligenceBadgeText.Set(string.Empty);
                    CaravansBadgeText.Set(foreignCaravan <= 0 ? string.Empty : foreignCaravan.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    UnitsFromSectorTypeId.Set((int) UnitsFromSectorConsistType.OnlyReinforcement);
                    break;
                default:
                    // Used for ToSector and Enemies. The count is every entry the query returned,
                    // so null entries and units without a time left are included.
                    MainBadgeText.Set(processedUnits.Count <= 0 ? string.Empty : processedUnits.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    IntelligenceBadgeText.Set(string.Empty);
                    CaravansBadgeText.Set(string.Empty);

                    UnitsFromSectorTypeId.Set((int) UnitsFromSectorConsistType.OnlyReinforcement);
                    break;
            }
        }

        /// <summary>
        /// Any troops payload with a non-Reinforcement order makes the result
        /// ReinforcementAndAttack. An empty sequence gives OnlyReinforcement.
        /// </summary>
        private UnitsFromSectorConsistType GetUnitsConsistType(IEnumerable<Unit> units)
        {
            return units.Any(u => u.TroopsPayload != null && u.TroopsPayload.Order != TroopsOrderId.Reinforcement)
                ? UnitsFromSectorConsistType.ReinforcementAndAttack
                : UnitsFromSectorConsistType.OnlyReinforcement;
        }

        /// <summary>
        /// Item path: a forward-moving unit with no bought sending-troops boost gets a prompt
        /// leading to the boosts category of the black market. Every other case opens the boost
        /// form for the tracked unit. Crystal path: asks for confirmation of the instant-return
        /// price before running the return command.
        /// </summary>
        private void BoostMoving(bool withItems)
        {
            if (withItems)
            {
                bool boostExists;
                bool isActive;
                using (var user = AppModel.ReadUser())
                {
                    var unit = _currentUnit.Get(user);
                    // isActive is true for a forward movement, which is the only case that
                    // requires the sending-troops boost.
                    isActive = unit.StateMovingForward != null;
                    boostExists = user.BlackMarket.BoughtSendingTroopsBoostExist();
                }

                if (isActive && !boostExists)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-unitMovingProgressControl-boostSendingTroopsDoesNotExist"), DialogResult.Ok, true, result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            AppViewModel.Forms.Open(FormType.BlackMarketForm,
                                new BlackMarketBaseContext.State(Categories.Boosts));
                        }
                    },null, Localizer.Instance.Localize("forms-boost-buyBoosts"));
                }
                else
                {
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentUnit));
                }
            }
            else
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var cost = user.Shop.GetInstantUnitReturnPrice(_currentUnit.Get(user));

                    // The confirmation dialog opens only when MiniBankHelper.CheckAndOpen returns
                    // true for the price.
                    if (MiniBankHelper.CheckAndOpen(cost))
                    {
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("controls-actionPanel-tracking-boostAlert", (int) cost.GoldMoney),
                            DialogResult.Yes | DialogResult.No, false, result =>
                            {
                                if (result != DialogResult.Yes)
                                {
                                    return;
                                }
                                // Runs after a Yes answer, using the tracked unit as it stands
                                // when the dialog closes.
                                new UnitReturnInstantlyCmd(_currentUnit).Execute();
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no unit is tracked or the sector has no command center. Otherwise it
        /// opens the moving-units tab.
        /// </summary>
        public void OnCommandCenterOpenClick()
        {
            if (_currentUnit.IsNull || _commandCenterRef.IsNull)
                return;

            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State { TabToOpen = CommandCenterContext.Tab.MovingUnits });
        }

        public void OnBoostButtonClick()
        {
            // Only the two boost actions do anything. None, Cancel and Back are ignored here.
            switch (Action)
            {
                case ActionTypes.BoostWithCrystals:
                    BoostMoving(false);
                    break;
                case ActionTypes.BoostWithItems:
                    BoostMoving(true);
                    break;
            }
        }

        public void OnCancelButtonClick()
        {
            string header;
            using (var user = AppModel.ReadUser())
            {
                var unit = _currentUnit.Get(user);
                // Trading units get their own confirmation text.
                header = unit.TradingPayload != null ? "controls-actionPanel-tracking-cancelTradingUnit" : "controls-actionPanel-tracking-cancelAlert";
            }

            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize(header),
                DialogResult.Yes | DialogResult.No,
                false,
                result =>
                {
                    // The callback runs later, so it checks again that the app is active and that
                    // a unit is still tracked.
                    if (result != DialogResult.Yes || !AppModel.IsActive || _currentUnit.IsNull)
                    {
                        return;
                    }
                    // The action is cleared before the command is sent, and it stays None until a
                    // later refresh computes it again.
                    Action = ActionTypes.None;
                    CancelUnit();
                });
        }

        /// <summary>
        /// Offers canceling by item through a confirmation popup. It returns silently while the
        /// unit is pending arrival or pending departure back.
        /// </summary>
        public void OnBackButtonClick()
        {
            DateTime? endTime = null;
            string header;
            Unit unit;

            using (var user = AppModel.ReadUser())
            {
                unit = _currentUnit.Get(user);

                if (unit.StatePendingArrival != null || unit.StatePendingDepartureBack != null)
                {
                    return;
                }

                if (unit.LeftTime != null)
                {
                    // Turns the remaining time into an absolute end time. With 60 seconds left,
                    // the popup deadline becomes now plus 57 seconds once the margin is
                    // subtracted. With no time left recorded, the deadline is null.
                    endTime = AppModel.ServerTime.UtcNow + unit.LeftTime.Value;
                }
                header = unit.TradingPayload != null ? "controls-actionPanel-tracking-cancelTradingUnit" : "controls-actionPanel-tracking-cancelAlert";
            }

            AppViewModel.Popups.Open(PopupType.UseItemConfirmationPopup, new UseItemConfirmationContext.State
                {
                    Deadline = endTime != null ? endTime - _safeEndTime : null,
                    BlackMarketItemId = (int)BlackMarketItemId.CancelUnit,
                    Header = Localizer.Instance.Localize(header),
                    Description = Localizer.Instance.Localize("popups-useItemConfirmationPopup-cancelUnitItemDescription"),
                    UseItemAction = () =>
                    {
                        Action = ActionTypes.None;
                        CancelUnit((int) BlackMarketItemId.CancelUnit);
                    }
                });
        }

        /// <summary>
        /// A null item id sends a plain cancel, while OnBackButtonClick passes the cancel-unit item
        /// id. Nothing is sent when no unit is tracked.
        /// </summary>
        private void CancelUnit(int? blackMarketItemId = null)
        {
            if (_currentUnit.IsNull)
                return;

            new UnitCancelCmd(_currentUnit, blackMarketItemId).Execute();
        }
    }
}
