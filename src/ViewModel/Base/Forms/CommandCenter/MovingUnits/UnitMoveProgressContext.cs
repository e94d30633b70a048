/*
 * Drives the progress bar, countdown and Cancel, Back and Boost buttons for one moving unit. Set
 * stores the unit, and Subscribe wraps it in a UserRef and enables normalized updates. Refresh
 * does a full update of progress, text and buttons. RefreshOnNormalized updates text and buttons
 * on each normalized tick and, once the remaining time runs out, does a last state update and
 * switches those ticks off. The click handlers re-read the unit through the UserRef and then open
 * confirmations or boost forms, or send cancel and instant-return commands.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
    public class UnitMoveProgressContext : RefreshableContext
    {
        public readonly Property<bool> CancelVisibility = new Property<bool>();
        public readonly Property<bool> BackVisibility = new Property<bool>();
        public readonly Property<bool> BoostVisibility = new Property<bool>();
        public readonly Property<bool> ForegroundVisibility = new Property<bool>();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly StringProperty DurationText = new StringProperty();
        public readonly StringProperty BoostPrice = new StringProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly BoolProperty IsForwardDirection = new BoolProperty();
        public readonly BoolProperty ProgressIsEmpty = new BoolProperty();
        public readonly FloatProperty LeftSeconds = new FloatProperty();
        private UserRef<Unit> _unitRef;
        /// <summary>
        /// A three-second margin before arrival: inside it Boost, Cancel and Back are hidden, and
        /// the Back popup deadline is moved earlier by this amount.
        /// </summary>
        private readonly TimeSpan _safeEndTime = TimeSpan.FromSeconds(3);
        private Unit _unit;
        /// <summary>
        /// Last instant-return price, written by SetButtonsVisibility only for units moving back
        /// with a non-zero target, and read by the forced path of OnBoostClick.
        /// </summary>
        private Resources _boostCost;

        /// <summary>
        /// Shows the foreground and clears the empty flag until the first update sets them from the
        /// unit's real state.
        /// </summary>
        public void Set(Unit unit)
        {
            _unit = unit;
            ForegroundVisibility.Set(true);
            ProgressIsEmpty.Set(false);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // The UserRef lets later handlers get the current unit from a fresh user read instead
            // of using the stored object.
            _unitRef = new UserRef<Unit>(user, _unit);
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadContext user)
        {
            
            if (_unitRef.IsNull)
                return;

            var unit = _unitRef.Get(user);
            UpdateState(unit);
            SimpleUpdate(unit);
            SetButtonsVisibility(user, unit);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_unitRef.IsNull)
                return;

            var unit = _unitRef.Get(user);

            // On normalized ticks, a unit pending arrival or pending departure back leaves the
            // view as it is.
            if (unit.StatePendingArrival != null || unit.StatePendingDepartureBack != null)
                return;

            var leftTime = unit.LeftTime;
            // Once the remaining time is unknown or has reached zero, a last state update runs and
            // normalized ticks are switched off through DisableOnNormalized.
            if (leftTime == null || leftTime.Value <= TimeSpan.Zero)
            {
                UpdateState(unit);
                SimpleUpdate(unit);

                Subscriber.DisableOnNormalized();

                return;
            }
            // While time remains, ProgressValue and LeftSeconds are not touched here; only text,
            // flags and buttons change.
            SimpleUpdate(unit);
            SetButtonsVisibility(user, unit);   
        }

        private void SimpleUpdate(Unit unit)
        {
            _unit = unit;
            // Moving means a forward or back state exists; with 90 s left while moving, a
            // formatted duration is shown, and otherwise the localized pending-state title
            // appears.
            var inMoving = _unit.StateMovingBack != null || _unit.StateMovingForward != null;
            if (inMoving && _unit.LeftTime != null && _unit.LeftTime.Value > TimeSpan.Zero)
            {
                DurationText.Set(FormatHelper.GetDateTimeString(_unit.LeftTime.Value, DateFormatModes.Full, true));
            }
            else
            {
                DurationText.Set(Localizer.Instance.Localize(UnitHelper.GetMovingUnitPendingStateTitle(unit)));
            }

            // Empty when the remaining time is within one second either way: 0.8 s or -0.5 s gives
            // true, and 5 s gives false.
            ProgressIsEmpty.Set(_unit.LeftTime.HasValue && Math.Abs(_unit.LeftTime.Value.TotalSeconds) <= 1);

            ForegroundVisibility.Set(inMoving);

            IsForwardDirection.Set(UnitHelper.GetUnitDirectionType(unit));
        }

        protected virtual void SetButtonsVisibility(UserReadContext user, Unit unit)
        {
            DateTime arrivalTime;

            if (unit.StateMovingForward != null)
            {
                arrivalTime = unit.StateMovingForward.ArrivalTime;
            }
            else if (unit.StateMovingBack != null)
            {
                arrivalTime = unit.StateMovingBack.ArrivalTime;
            }
            else
            { 
                // With no moving state, the default DateTime lies far in the past, so arrivalTime
                // minus now is negative and safeArrivalTime is false, which hides Boost, Cancel
                // and Back.
                arrivalTime = new DateTime();
            }

            // Takes the Canceling flag of whichever moving state exists, and false when the unit
            // is in neither.
            var alreadyCanceled = unit.StateMovingForward == null ? unit.StateMovingBack != null && unit.StateMovingBack.Canceling : unit.StateMovingForward.Canceling;
            var safeArrivalTime = (arrivalTime - AppModel.ServerTime.UtcNow) > _safeEndTime;
            var isTradingUnit = unit.TradingPayload != null;

            if (AppModel.Settings.Features.MovementBoostsEnabled == false)
            {
                BoostVisibility.Set(false);
            }
            else
            {
                // Boost needs all of these: not canceling, a non-zero target that is not the
                // current user, more than three seconds to arrival, and, for trading units, no
                // forward movement.
                BoostVisibility.Set(!alreadyCanceled &&
                                unit.TargetUserId != 0 && 
                                (!isTradingUnit || 
                                unit.StateMovingForward == null) &&
                                unit.TargetUserId != AppModel.UserId && safeArrivalTime);
            }
            // ForceBoost means no time boost item is owned and the unit is not moving forward;
            // OnBoostClick then goes straight to the paid instant return.
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) &&
                            unit.StateMovingForward == null);
            
            // The price is refreshed only here; in other cases BoostPrice and _boostCost keep
            // their previous values.
            if (unit.StateMovingBack != null && unit.TargetUserId != 0)
            {
                _boostCost = user.Shop.GetInstantUnitReturnPrice(unit);
                BoostPrice.Set(_boostCost.GoldMoney);                
            }

            // Only the owner of a cancelable unit with a safe arrival margin may see Cancel or
            // Back.
            if (!user.Units.IsCancelable(unit.UnitId) || unit.OwnerUserId != AppModel.UserId || !safeArrivalTime)
            {
                CancelVisibility.Set(false);
                BackVisibility.Set(false);
                return;
            }
            
            var unitFeatures = AppModel.Settings.Features.Unit;
            // The cancel period counts from forward departure: a unit that departed 20 s ago with
            // a 30 s period is inside it.
            var unitInCancelPeriod = (AppModel.ServerTime.UtcNow - unit.StateMovingForward.DepartureTime) < unitFeatures.CancelationPeriod;
            // Trading cancel is blocked when cancel is enabled, the unit is trading, and the
            // settings limit trading cancelation to the item.
            var isTradingCancelPrevented = AppModel.Settings.Features.CancelUnitEnabled &&
                                            isTradingUnit &&
                                            unitFeatures.TradingCancelationForItemOnly;

            // Inside the period, Cancel is shown. Past it, or when trading cancel is blocked, Back
            // (the item cancel of OnBackClick) appears only if the cancel feature is enabled.
            if (unitInCancelPeriod && !isTradingCancelPrevented)
            {
                CancelVisibility.Set(true);
                BackVisibility.Set(false);
            }
            else
            {
                CancelVisibility.Set(false);
                BackVisibility.Set(AppModel.Settings.Features.CancelUnitEnabled);
            }
        }

        private void UpdateState(Unit unit)
        {
            if (unit.Progress.HasValue)
            {
                // Progress is a percentage, so 45 becomes 0.45.
                ProgressValue.Set(unit.Progress.Value / 100f);
            }

            var leftTime = unit.LeftTime;
            var unitState = UnitHelper.GetUnitState(unit);
            // LeftSeconds updates only outside the two pending states and when the remaining time
            // is known; otherwise it keeps its last value.
            var inMovingState = unitState != UnitHelper.UnitState.UnitStatePendingArrival && unitState != UnitHelper.UnitState.UnitStatePendingDepartureBack;

            if (leftTime != null)
            {
                if (inMovingState)
                {
                    LeftSeconds.Set((float)leftTime.Value.TotalSeconds);
                }
            }
        }

        public void OnCancelClick()
        {
            string confirmationPopupLocString;
            using (var user = AppModel.ReadUser())
            {
                var unit = _unitRef.Get(user);
                // Trading units get their own confirmation text.
                confirmationPopupLocString = unit.TradingPayload != null
                                                ? "controls-actionPanel-tracking-cancelTradingUnit"
                                                : "controls-actionPanel-tracking-cancelAlert";
            }
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(confirmationPopupLocString),
                DialogResult.Yes | DialogResult.No, false, result =>
                {

                    // Any answer but Yes closes without cancelling; Yes cancels without an item.
                    if (result != DialogResult.Yes)
                    {
                        return;
                    }

                    CancelUnit();
                });

        }

        public void OnBoostClick()
        {
            // Forced path: MiniBankHelper checks the stored price, and only when it returns true
            // does the purchase confirmation open, whose confirm runs UnitReturnInstantlyCmd.
            if (ForceBoost.Value)
            {
                var confirmationShown = MiniBankHelper.CheckAndOpen(_boostCost);
                if (!confirmationShown)
                {
                    return;
                }

                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                                         PurchaseConfirmationContext.State.MakePurchaseConfirmation(_boostCost,
                                                                                                    new UnitReturnInstantlyCmd(_unitRef).Execute));
            }
            else if (_unit.StateMovingBack != null)
            {
                // Units moving back open the boost form directly.
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_unitRef));
            }
            else if (_unit.StateMovingForward != null)
            {
                bool boughtBoostExist;
                using (var user = AppModel.ReadUser())
                {
                    boughtBoostExist = user.BlackMarket.BoughtSendingTroopsBoostExist();
                }

                // Forward boosts need a bought sending-troops boost; without one, a message offers
                // to open the black market on its boosts category.
                if (!boughtBoostExist)
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                                                    Localizer.Instance.
                                                     Localize(
                                                         "forms-unitMovingProgressControl-boostSendingTroopsDoesNotExist"),
                                                    DialogResult.Ok,
                                                    true,
                                                    result =>
                                                        {
                                                            if (result == DialogResult.Ok)
                                                            {
                                                                AppViewModel.Forms.Open(FormType.BlackMarketForm,
                                                                                        new BlackMarketBaseContext.
                                                                                            State(Categories.
                                                                                                      Boosts));
                                                            }
                                                        },
                                                    null,
                                                    Localizer.Instance.Localize("forms-boost-buyBoosts"));

                    return;
                }

                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_unitRef));
            }            
        }
        public void OnBackClick()
        {
            DateTime? inMovingUnitEndTime;
            string confirmationPopupLocString;
            using (var user = AppModel.ReadUser())
            {
                var unit = _unitRef.Get(user);
                // A pending unit cannot be sent back, so nothing opens.
                if (unit.StatePendingArrival != null || unit.StatePendingDepartureBack != null)
                {
                    return;
                }

                var leftTime = unit.LeftTime;
                // The end time is now plus the remaining time, or null when that time is unknown.
                inMovingUnitEndTime = leftTime != null ? AppModel.ServerTime.UtcNow + unit.LeftTime : null;

                confirmationPopupLocString = unit.TradingPayload != null
                                                ? "controls-actionPanel-tracking-cancelTradingUnit"
                                                : "controls-actionPanel-tracking-cancelAlert";
            }
            // The deadline is the end time minus the three-second margin, so 60 s left gives now
            // plus 57 s, and a null end time stays null. Using the item cancels with the
            // CancelUnit item id.
            AppViewModel.Popups.Open(PopupType.UseItemConfirmationPopup, new UseItemConfirmationContext.State
                                                                             {
                                                                                 Deadline = inMovingUnitEndTime - _safeEndTime,
                                                                                 BlackMarketItemId = (int)BlackMarketItemId.CancelUnit,
                                                                                 Header =
                                                                                     Localizer.Instance.Localize(confirmationPopupLocString),
                                                                                 Description =
                                                                                     Localizer.Instance.
                                                                                     Localize(
                                                                                         "popups-useItemConfirmationPopup-cancelUnitItemDescription"),
                                                                                 UseItemAction =
                                                                                     () =>
                                                                                     CancelUnit((int)BlackMarketItemId.CancelUnit)
                                                                             });
        }

        private void CancelUnit(int? blackMarketItemId = null)
        {
            // Without a unit reference there is nothing to cancel; blackMarketItemId is null for
            // the plain cancel and the CancelUnit item for Back.
            if (_unitRef.IsNull)
                return;

            new UnitCancelCmd(_unitRef, blackMarketItemId).Execute();
        }
    }
}
