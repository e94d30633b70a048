/*
 * Handles a unit reaching the end of a move. The arrived-at-target and arrived-at-owner
 * notifications are chosen from its moving states as they stand before user.Units.Arrive runs. If
 * both states are set, both notifications are sent. The unit-state change is then queued.
 */
using System;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Units;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventUnitArrived : NEvent
    {
        private readonly Unit _unit;

        public NEventUnitArrived(Unit unit, DateTime time) : base(time)
        {
            _unit = unit;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            if (_unit.StateMovingForward != null)
            {
                user.Notifications.UnitArrivedToTarget(_unit, Time);
            }

            if (_unit.StateMovingBack != null)
            {
                user.Notifications.UnitArrivedToOwner(_unit, Time);
            }
            
            user.Units.Arrive(_unit);
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }
    }
}
