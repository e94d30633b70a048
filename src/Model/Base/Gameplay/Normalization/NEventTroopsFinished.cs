/*
 * Finishes units of a queued troops order. A normal finish completes one unit, or every pending
 * unit when FinishAll is set. A boost-marked event instead turns BoostTime into finished units
 * through ProcessBoost. Finished units go to the bunker unit, wholly or by the group's bunker
 * percentage. An emptied order leaves the queue, and the next order of the same group starts at
 * the event time.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventTroopsFinished : NEvent
    {
        private readonly TroopsOrder _order;

        public NEventTroopsFinished(TroopsOrder order, DateTime time) : base(time)
        {
            _order = order;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var troopsType = StaticData.GetObjectType(_order.TypeId);
            var showNotification = true;

            if (_order.ConstructionInfo.InstantFinish)
            {
                _order.ConstructionInfo.InstantFinish = false;
                showNotification = false;
            }

            long finishedCount;
            // A non-null BoostNormalizationTime marks this event as boost-triggered. It is cleared
            // so that the order's next event takes the normal path.
            if (_order.BoostNormalizationTime != null)
            {
                _order.BoostNormalizationTime = null;
                finishedCount = ProcessBoost(user, fromTime);

                // A null total time left becomes zero, so the check below fails and no
                // notification is scheduled.
                var nextOrderFinishTime = user.Normalization.Time + user.Troops.Factory.GetFirstOrderTotalTimeLeft(troopsType.TroopsInfo.GroupId).GetValueOrDefault();

                AppModel.LocalNotifications.CancelTroops((int) _order.Id);

                if (nextOrderFinishTime > user.Normalization.Time)
                {
                    AppModel.LocalNotifications.ScheduleTroops((int) _order.Id, nextOrderFinishTime);
                }

                // The boost only shifted the order's times, so the method returns before
                // PendingCount or troop placement changes.
                if (finishedCount == 0)
                {
                    user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
                    return;
                }
            }
            else
            {
                user.ConstructionData.SetConstructionPeriod(_order, Time);
                // FinishAll completes every pending unit at once; otherwise exactly one unit is
                // finished.
                finishedCount = _order.FinishAll ? _order.PendingCount : 1;
            }

            _order.PendingCount -= finishedCount;

            if (AppModel.Settings.Features.Shop.IsAutohideTroopsEnabled(user) || user.Effect.IsActiveEffectForCurrentUser(EffectTypeId.UserAutoMoveTroopsBunker))
            {
                var troops = new Troops.Troops(troopsType.Id, finishedCount);
                var unit = user.Units.FindOrCreateInBunkerUnit();

                unit.MergeTroopsPayload(troops);
            }
            else
            {
                var groupId = (int) troopsType.TroopsInfo.GroupId;
                var percentage = user.ConstructionData.GetTroopsMoveToBunkerPercentage(groupId);

                // Math.Round rounds halves to even: 5 units at 50% gives 2.5, so 2 units go to the
                // bunker and 3 to the buffer.
                var unitsToBunker = (long)Math.Round(finishedCount * (percentage / 100.0));
                var unitsInBuffer = finishedCount - unitsToBunker;

                if (unitsToBunker > 0)
                {
                    var unit = user.Units.FindOrCreateInBunkerUnit();
                    var troops = new Troops.Troops(troopsType.Id, unitsToBunker);
                    unit.MergeTroopsPayload(troops);
                }

                if (unitsInBuffer > 0)
                {
                    var troops = new Troops.Troops(troopsType.Id, unitsInBuffer);
                    user.Troops.AddTroops(troops);
                }
            }


            user.Stats.TroopsBuilt(troopsType, finishedCount);
            QuestCompletionByTroops.TryComplete(user, (TroopsTypeId)troopsType.Id, finishedCount);

            // Once nothing is pending, the order is removed, the next order of the same group gets
            // its period from Time, and the local notification is cancelled.
            if (_order.PendingCount == 0)
            {
                user.Troops.Factory.Orders.Remove(_order);
                var nextOrder = user.Troops.Factory.GetFirstOrder(troopsType.TroopsInfo.GroupId);
                if (nextOrder != null)
                {
                    user.ConstructionData.SetConstructionPeriod(nextOrder, Time);
                }

                if (showNotification)
                {
                    user.Notifications.TrainingCompleted(_order, Time);
                }

                AppModel.LocalNotifications.CancelTroops((int) _order.Id);
            }
            user.Troops.Factory.OnTroopsOrderChanged.Enqueue(_order);
        }

        /// <summary>
        /// Turns BoostTime into finished units, with orderTimeSpan as the time of one unit. For
        /// example, with a 10-minute unit, 4 minutes left, a 27-minute boost and 5 pending: the
        /// first unit leaves 23 minutes, two more leave 3, and the next unit ends 7 minutes after
        /// fromTime. It returns 3.
        /// </summary>
        private long ProcessBoost(UserEditContext user, DateTime fromTime)
        {
            var orderTimeSpan = TimeSpan.FromTicks(user.ConstructionData.GetConstructionTicks(_order, 0, false));
            var boostTimeSpan = _order.BoostTime.Value;

            _order.BoostTime = null;
            var currentOrderTimeLeft = _order.ConstructionInfo.ConstructionFinishTime.Value - fromTime;

            // A boost shorter than the time left finishes nothing and moves start and finish
            // earlier by the boost; an equal boost finishes the unit.
            if (boostTimeSpan < currentOrderTimeLeft)
            {
                _order.ConstructionInfo.ConstructionFinishTime = _order.ConstructionInfo.ConstructionFinishTime - boostTimeSpan;
                _order.ConstructionInfo.ConstructionStartTime = _order.ConstructionInfo.ConstructionStartTime - boostTimeSpan;

                return 0;
            }

            var finishedUnits = 1L;
            boostTimeSpan -= currentOrderTimeLeft;

            // The test is strictly greater: leftover exactly equal to one unit time finishes no
            // extra unit, and that unit's finish time becomes fromTime below.
            while (boostTimeSpan > orderTimeSpan && _order.PendingCount > finishedUnits)
            {
                finishedUnits++;
                boostTimeSpan -= orderTimeSpan;
            }

            // When every pending unit is finished, the leftover boost is stored back in BoostTime.
            if (_order.PendingCount == finishedUnits)
            {
                _order.BoostTime = boostTimeSpan;
                return finishedUnits;
            }

            _order.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(fromTime + (orderTimeSpan - boostTimeSpan));
            _order.ConstructionInfo.ConstructionStartTime = Normalizer.NormalizeTime(_order.ConstructionInfo.ConstructionFinishTime.Value - orderTimeSpan);

            return finishedUnits;
        }
    }
}
