/*
 * Spends a bought boost item to shorten the return trip of a unit that is moving back. Validate
 * caches the unit and the item type in fields, so it must run before PreEdit. PreEdit removes the
 * item and moves the arrival earlier, saving the previous values. Edit then applies the server's
 * arrival time and reschedules the local notification, and Undo puts back the item, LastItemId and
 * the arrival time.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Units
{
    public class UnitReturnBoostCmd : UserEditCmd<UnitReturnBoostCmd.Input, UnitReturnBoostCmd.Output>
    {
        private Unit _unit;
        private BlackMarketItem _item;
        private UserBlackMarketItem _removedItem;
        private DateTime _prevArrivalTime;
        private long _lastBlackMarketItemId;

        public UnitReturnBoostCmd(UserRef<Unit> unit, int blackMarketItemId)
        {
            EventCategory = EventCategory.Units;
            using(var user = AppModel.ReadUserOrUseCurrent())
            {
                Init("UnitReturnBoost", new Input
                {
                    UnitId = unit.Get(user).UnitId,
                    BlackMarketItemId = blackMarketItemId
                });
            }
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // Only an owned unit that is currently moving back qualifies.
            _unit = user.Units.Get().SingleOrDefault(u => u.UnitId == input.UnitId && u.StateMovingBack != null && u.OwnerUserId == user.Id);
            if (_unit == null) throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "Unit not found or not moving back");
            _item = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId);
            if (_item == null) throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");
            if (_item.BoostData == null) throw new ClientLogicException(ErrorCode.BlackMarket_CannotActivateBoughtItem, "The item is not boost item");
            // The user must hold at least one bought item of this type.
            if (user.BlackMarket.BoughtItems.FirstOrDefault(bmi => (int)bmi.TypeId == input.BlackMarketItemId) == null) throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "There is no item with such id");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Saved so that Undo can restore it together with the removed item.
            _lastBlackMarketItemId = user.BlackMarket.LastItemId;
            _prevArrivalTime = _unit.StateMovingBack.ArrivalTime;

            TimeSpan delta = TimeSpan.FromSeconds(_item.BoostData.TimeSeconds);

            DateTime newDate = _prevArrivalTime.Subtract(delta);
            _removedItem = user.BlackMarket.RemoveItem(input.BlackMarketItemId);
            // The arrival is moved earlier by the boost but never earlier than the normalization
            // time. Example: an arrival at 12:10 with a 600 s boost becomes 12:00; if the
            // normalization time is 12:05, it becomes 12:05 instead.
            _unit.StateMovingBack.ArrivalTime = newDate <= user.Normalization.Time ? user.Normalization.Time : newDate;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The server's arrival time replaces the local estimate from PreEdit.
            _unit.StateMovingBack.ArrivalTime = output.ArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
            AppModel.LocalNotifications.ScheduleUnit(_unit);
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            user.BlackMarket.LastItemId = _lastBlackMarketItemId;
            // Depends on _removedItem, which PreEdit captured.
            user.BlackMarket.AddItem(_removedItem);
            _unit.StateMovingBack.ArrivalTime = _prevArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
            return false;
        }

        public class Input
        {
            [Json("i")] public long UnitId;
            [Json("b")] public int BlackMarketItemId;
        }

        public class Output
        {
            [Json("p")] public Resources Price;
            [Json("a")] public DateTime ArrivalTime;
        }
    }
}
