/*
 * Per-user world state serialized with one-letter keys: units, robbery and caravan counters,
 * trading figures and related dates. Update takes every field from another instance and merges
 * Units by UnitId, raising events for added and removed units. It then schedules or cancels the
 * local robbery notification. CalcHash folds every field into one order-dependent value.
 * GetNextEvent finds the earliest unit arrival or robbery availability due by a given time.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Map
{
    public class UserWorldData : INormalizable, IUpdatable<UserWorldData>
    {
        [JsonAttribute("i")]
        public long LastUnitId;

        [JsonAttribute("u")]
        public List<Unit> Units;

        [JsonAttribute("r")]
        public int RobberyCounter;

        [JsonAttribute("z")]
        public bool WasUserCheatGrabFixed;

        [JsonAttribute("c")]
        public DateTime LastTimeVipActivatorUsed;

        [JsonAttribute("d")]
        public DateTime? NextAvailableRobberyDate;

        [JsonAttribute("x")]
        public int DrawingCaravansSentToday;

        [JsonAttribute("y")]
        public int ResourceCaravansSentToday;

        [JsonAttribute("f")]
        public List<UserResourceFlow> ResourcesFlow;

        [JsonAttribute("g")]
        public Resources IncomingResourcesToday;

        [JsonAttribute("o")]
        public int IncomingDrawingsToday;

        [JsonAttribute("t")]
        public DateTime? LastIncomingCaravansDate;

        [JsonAttribute("a")]
        public int TradingOffersToday;

        [JsonAttribute("n")]
        public double TradingCapacityToday;

        [JsonAttribute("e")]
        public DateTime? TradingOfferDate;

		[JsonAttribute("b")]
        public bool? CanNotBeAttacked;

        [JsonAttribute("j")]
        public DateTime? LastSectorRobberyDate;

        [JsonAttribute("q")]
        public double ResourcesRobbed;

        [JsonAttribute("v")]
        public DateTime? LastResourcesRobbedDate;

        /// <summary>
        /// Scalars and references are assigned directly. Units alone is merged by UnitId through
        /// UpdatableUtils.UpdateAll, with callbacks for added and removed units.
        /// </summary>
        public void Update(UserEditContext user, UserWorldData other)
        {
            LastUnitId = other.LastUnitId;
            RobberyCounter = other.RobberyCounter;
            WasUserCheatGrabFixed = other.WasUserCheatGrabFixed;
            LastTimeVipActivatorUsed = other.LastTimeVipActivatorUsed;
            NextAvailableRobberyDate = other.NextAvailableRobberyDate;
            DrawingCaravansSentToday = other.DrawingCaravansSentToday;
            ResourceCaravansSentToday = other.ResourceCaravansSentToday;
            IncomingResourcesToday = other.IncomingResourcesToday;
            IncomingDrawingsToday = other.IncomingDrawingsToday;
            LastIncomingCaravansDate = other.LastIncomingCaravansDate;
            TradingOffersToday = other.TradingOffersToday;
            TradingCapacityToday = other.TradingCapacityToday;
            TradingOfferDate = other.TradingOfferDate;
			CanNotBeAttacked = other.CanNotBeAttacked;
            LastSectorRobberyDate = other.LastSectorRobberyDate;
            ResourcesRobbed = other.ResourcesRobbed;
            LastResourcesRobbedDate = other.LastResourcesRobbedDate;
            // The ResourcesFlow list reference itself is taken over, so both instances share it
            // afterwards.
            ResourcesFlow = other.ResourcesFlow;

            UpdatableUtils.UpdateAll(
                    user,
                    ref Units,
                    other.Units,
                    (t, o) => t.UnitId == o.UnitId,
                    (cx, u) =>
                    {
                        // Every added unit raises OnUnitAdded. Only units owned by someone other
                        // than this user also produce a notification.
                        cx.Units.OnUnitAdded.Enqueue(u);
                        if (u.OwnerUserId != cx.Id)
                        {
                            cx.Notifications.UnitAdded(u);
                        }
                    },
                    (cx, u) =>
                    {
                        cx.Units.OnUnitRemoved.Enqueue(u);
                    }
                );

            // Runs after the merge. A set NextAvailableRobberyDate schedules the local
            // notification, and null cancels it.
            if (NextAvailableRobberyDate != null)
            {
                AppModel.LocalNotifications.ScheduleRobberyAvailable(NextAvailableRobberyDate.Value);
            }
            else
            {
                AppModel.LocalNotifications.CancelRobberyAvailable();
            }
        }

        /// <summary>
        /// Each step computes (hash * 397) ^ value, since * binds tighter than ^. Null nullables
        /// hash to 0, the same as the explicit null checks. Swapping two lines changes the result.
        /// </summary>
        public int CalcHash()
        {
            int hash = LastUnitId.GetHashCode();

            hash = hash * 397 ^ RobberyCounter;
            hash = hash * 397 ^ NextAvailableRobberyDate.GetHashCode();
            hash = hash * 397 ^ DrawingCaravansSentToday;
            hash = hash * 397 ^ ResourceCaravansSentToday;
            hash = hash * 397 ^ (IncomingResourcesToday == null ? 0 : IncomingResourcesToday.GetHashCode());
            hash = hash * 397 ^ IncomingDrawingsToday;
            hash = hash * 397 ^ LastIncomingCaravansDate.GetHashCode();
            hash = hash * 397 ^ TradingOffersToday;
            hash = hash * 397 ^ TradingCapacityToday.GetHashCode();
            hash = hash * 397 ^ TradingOfferDate.GetHashCode();
            hash = hash * 397 ^ CanNotBeAttacked.GetHashCode();
            hash = hash * 397 ^ LastSectorRobberyDate.GetHashCode();
            hash = hash * 397 ^ WasUserCheatGrabFixed.GetHashCode();
            hash = hash * 397 ^ LastTimeVipActivatorUsed.GetHashCode();
            hash = hash * 397 ^ ResourcesRobbed.GetHashCode();
            hash = hash * 397 ^ (LastResourcesRobbedDate == null ? 0 : LastResourcesRobbedDate.GetHashCode());
            hash = hash * 397 ^ (Units == null ? 0 : UpdatableUtils.CalcHash(Units, o => o.CalcHash()));
            hash = hash * 397 ^ (ResourcesFlow == null ? 0 : UpdatableUtils.CalcHash(ResourcesFlow, null));

            return hash;
        }

        /// <summary>
        /// Returns the earliest event due at or before time, or null if none. A robbery wins only
        /// when it is strictly earlier than the unit arrival. On a tie, for example both at 10:00,
        /// the unit event is returned.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            // This serves as the upper bound passed by ref; GetNextArrivedUnit lowers it to the
            // chosen unit's arrival.
            DateTime nextUnitTime = time;
            var nextArrivedUnit = GetNextArrivedUnit(ref nextUnitTime);

            var nextRobberyAvailableTime = GetNextRobberyAvailableTime(time);

            if (nextRobberyAvailableTime != null)
            {
                if (nextArrivedUnit == null || nextRobberyAvailableTime.Value < nextUnitTime)
                {
                    return new NEventRobberyAvailable(nextRobberyAvailableTime.Value);
                }
            }

            if (nextArrivedUnit != null)
            {
                return new NEventUnitArrived(nextArrivedUnit, nextUnitTime);
            }


            return null;
        }

        /// <summary>
        /// The bound keeps dropping. With time 12:00 and arrivals 11:00, 11:30 and 10:00, it takes
        /// 11:00, skips 11:30 and ends at 10:00. Equal times are accepted, so the later unit in the
        /// list wins ties.
        /// </summary>
        private Unit GetNextArrivedUnit(ref DateTime time)
        {
            Unit res = null;

            foreach (Unit u in Units)
            {
                var arrTime = GetArrivalTime(u);
                if (arrTime == null ||
                   (arrTime != null && arrTime.Value > time))
                    continue;
                res = u;
                time = arrTime.Value;
            }
            return res;
        }

        private static DateTime? GetArrivalTime(Unit u)
        {
            // A forward move counts only when it is not being canceled. Otherwise the return
            // trip's arrival is used, and a unit with neither has no arrival.
            if (u.StateMovingForward != null && !u.StateMovingForward.Canceling)
                return u.StateMovingForward.ArrivalTime;
            if (u.StateMovingBack != null)
                return u.StateMovingBack.ArrivalTime;
            return null;
        }

        private DateTime? GetNextRobberyAvailableTime(DateTime time)
        {
            // Only a date already reached by time is due; a future date yields null.
            if (NextAvailableRobberyDate != null &&
                NextAvailableRobberyDate.Value <= time)
            {
                return NextAvailableRobberyDate.Value;
            }

            return null;
        }
    }
}
