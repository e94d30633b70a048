/*
 * Pays resources to bring a unit that is moving back home at once. Validate caches the unit and
 * its price, and PreEdit charges that price and sets the arrival to the normalization time. Edit
 * reconciles the charge and the arrival with the server's values and cancels the unit's local
 * notification. Undo refunds the price and restores the saved arrival time.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Units
{
    public class UnitReturnInstantlyCmd : UserEditCmd<UnitReturnInstantlyCmd.Input, UnitReturnInstantlyCmd.Output>
    {
        private Unit _unit;
        private Resources _price;
        private DateTime _prevArrivalTime;

        public UnitReturnInstantlyCmd(UserRef<Unit> unit)
        {
            EventCategory = EventCategory.Units;
            using(var user = AppModel.ReadUser())
                Init("UnitReturnInstantly", new Input {UnitId = unit.Get(user).UnitId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            _unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.StateMovingBack != null && u.OwnerUserId == user.Id);
            if (_unit == null) throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "Unit not found or not moving back");
            // The price is fixed here and reused by PreEdit, Edit and Undo.
            _price = user.Shop.GetInstantUnitReturnPrice(_unit);
            if (!user.Resources.IsEnough(_price)) throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to return unit");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            user.Resources.Substract(_price);
            if (_unit.StateMovingBack != null)
            {
                _prevArrivalTime = _unit.StateMovingBack.ArrivalTime;
                // Arrival set to the normalization time, so the unit counts as home at once.
                _unit.StateMovingBack.ArrivalTime = user.Normalization.Time;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // If the server charged a different amount, the difference is returned. For example, a
            // local price of 100 and a server price of 80 adds back 20.
            if (_price.NotEquals(output.Price)) user.Resources.Add(_price.Substract(output.Price));
            if (_unit.StateMovingBack != null)
            {
                _unit.StateMovingBack.ArrivalTime = output.ArrivalTime;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
            // The unit is back already, so its pending local notification is cancelled.
            AppModel.LocalNotifications.CancelUnit(_unit.UnitId);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            // Refunds the full local price that PreEdit subtracted.
            user.Resources.Add(_price);
            if (_unit.StateMovingBack != null)
            {
                _unit.StateMovingBack.ArrivalTime = _prevArrivalTime;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
            return false;
        }

        public class Input
        {
            [Json("i")] public long UnitId;
        }

        public class Output
        {
            [Json("p")] public Resources Price;
            [Json("a")] public DateTime ArrivalTime;
        }
    }
}
