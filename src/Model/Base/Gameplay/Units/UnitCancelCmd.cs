/*
 * Cancels a unit that is moving forward. Validate checks ownership, payload kind, state and the
 * cancellation period. PreEdit changes local state at once: units bound for a raid location or
 * carrying a bunker order are unloaded and removed, and any other unit is only flagged as
 * canceling. Edit records statistics and notifications, and Undo reverses the PreEdit branch that
 * was taken.
 */
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Units
{
    public class UnitCancelCmd : UserEditCmd<UnitCancelCmd.Input, Void>
    {
        /// <summary>
        /// Kept as a reference and resolved against each context, rather than holding a Unit
        /// object.
        /// </summary>
        private UserRef<Unit> _unit;
        public UnitCancelCmd(UserRef<Unit> unit, int? blackMarketItemId = null)
        {
            EventCategory = EventCategory.Units;
            _unit = unit;
            // The user is read here only to turn the reference into the UnitId sent as input.
            using(var user = AppModel.ReadUserOrUseCurrent())
            {
                Init("CancelUnit", new Input
                {
                    UnitId = unit.Get(user).UnitId,
                    BlackMarketItemId = blackMarketItemId,
                });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // The unit must belong to the current user. SingleOrDefault throws if more than one
            // unit matches.
            Unit unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.OwnerUserId == user.Id);
            if (unit == null) throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Unit not found");
            // A unit that has both a trading payload and a trading offer payload cannot be
            // cancelled.
            if (unit.TradingPayload != null && unit.TradingOfferPayload != null) throw new ClientLogicException(ErrorCode.Cancel_CouldNotCancelTradingOfferUnit, "Could not cancel trading offer unit");
            if (unit.StateMovingForward == null) throw new ClientLogicException(ErrorCode.Cancel_CouldCancelMovingForwardUnitOnly, "Could cancel moving forward unit only");
            var period = AppModel.Settings.Features.Unit.CancelationPeriod;
            // Without a black market item, cancelling is allowed only within CancelationPeriod of
            // departure. With an item, the period does not apply. For example, with a 1-minute
            // period a unit that left 90 s ago is refused unless an item is given.
            if (!input.BlackMarketItemId.HasValue && AppModel.ServerTime.UtcNow - unit.StateMovingForward.DepartureTime >= period) throw new ClientLogicException(ErrorCode.Cancel_CancellationPeriodIsOver, "Cancelation period is over");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            Unit unit = _unit.Get(user);
            // Raid-location targets and bunker orders are removed immediately instead of waiting
            // for the flag below.
            bool isBunkerOrder = unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker;
            if (unit.TargetTypeId == MapObjectTypeId.RaidLocation || isBunkerOrder)
            {
                bool isFunctioningBunker = user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAutoMoveTroopsBunker);

                // Troops go to the bunker only when the auto-move bunker effect is active and the
                // unit is not itself a bunker order. A bunker order always goes through the plain
                // Unload.
                if (isFunctioningBunker && !isBunkerOrder)
                {
                    user.Units.UnloadToBunker(unit);
                }
                else
                {
                    user.Units.Unload(unit);
                }

                user.Units.Remove(unit);
            }
            else
            {
                // Other units stay in the list, only marked as canceling.
                unit.StateMovingForward.Canceling = true;
                user.Units.OnUnitStateChanged.Enqueue(unit);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            Unit unit = _unit.Get(user);
            // The reinforcement statistic counts only reinforcements sent to a user, not to a
            // location or raid location.
            if (unit.TargetTypeId != MapObjectTypeId.RaidLocation
                && unit.TroopsPayload != null
                && unit.TroopsPayload.Order == TroopsOrderId.Reinforcement
                && unit.TargetTypeId == MapObjectTypeId.UserOrLocation
                && !unit.TargetIsLocation)
            {
                user.Stats.ReinforcementCanceled(unit.TroopsPayload.Troops);
            }
            if (unit.TradingPayload != null)
            {
                user.Stats.CaravanCanceled();
            }
            // Shares the robbery notification check with the full-refresh path.
            EditOnFullUserRefresh(user, input, output);
            if (input != null && input.BlackMarketItemId.HasValue)
                user.Notifications.CancelUnitItemActivated();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            var unit = _unit.Get(user);
            // A robbery aimed at a user whose target no longer has an occupant unit cancels the
            // local "robbery available" notification.
            if ((unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Robbery) &&
                unit.TargetTypeId != MapObjectTypeId.RaidLocation &&
                user.Units.FindOccupantUnit(unit.TargetUserId) == null)
            {
                AppModel.LocalNotifications.CancelRobberyAvailable();
            }
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            Unit unit = _unit.Get(user);
            // Must use the same condition as PreEdit, so the unit is loaded again and re-added
            // exactly when PreEdit removed it.
            if (unit.TargetTypeId == MapObjectTypeId.RaidLocation
                || (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker))
            {
                user.Units.Load(unit, null);
                user.Units.Add(unit);
            }
            else
            {
                unit.StateMovingForward.Canceling = false;
                user.Units.OnUnitStateChanged.Enqueue(unit);
            }
            return false;
        }

        public class Input
        {
            [Json("i")] public long UnitId;
            /// <summary>
            /// Null means an ordinary cancel, which is limited by the cancellation period.
            /// </summary>
            [Json("b")] public int? BlackMarketItemId;
        }
    }
}
