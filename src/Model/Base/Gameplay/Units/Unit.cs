/*
 * Models one dispatched unit travelling between its owner and a target, serialized with short JSON
 * keys. Its state is spread over several nullable state fields: each transition method first
 * clears them all through ResetState, then sets exactly one. Update merges a newer snapshot of the
 * same unit and raises arrival notifications by comparing the old state with the incoming one. The
 * timing properties read whichever moving state is set and compare it with AppModel.ServerTime.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Gameplay.Units.States;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Units
{
    public class Unit : IUpdatable<Unit>
    {
        [Json("i")] public long UnitId;
        [Json("o")] public long OwnerUserId;
        [Json("t")] public long TargetUserId;
        [Json("u")] public MapObjectTypeId TargetTypeId;
        [Json("sf")] public UnitStateMoving StateMovingForward;
        [Json("sb")] public UnitStateMoving StateMovingBack;
        [Json("ss")] public UnitStateInSector StateInTargetSector;
        [Json("sp")] public UnitStatePendingArrival StatePendingArrival;
        [Json("sr")] public UnitStatePendingDepartureBack StatePendingDepartureBack;
        [Json("sc")] public UnitStateCanceling StateCanceling;
        [Json("sa")] public UnitStateCancelationFailed StateCancelationFailed;
        [Json("pd")] public TradingPayload TradingPayload;
        [Json("po")] public TradingOfferPayload TradingOfferPayload;
        [Json("pt")] public TroopsPayload TroopsPayload;
        [Json("b")] public List<int> UsedBlackMarketItems;
        [Json("c")] public List<int> CompensationBlackMarketItems;

        /// <summary>
        /// A negative TargetUserId marks a location target rather than a user.
        /// </summary>
        public bool TargetIsLocation { get { return TargetUserId < 0; } }

        /// <summary>
        /// Stores the location id negated. For example, setting 42 stores TargetUserId = -42, which
        /// makes TargetIsLocation true, and reading it back gives 42.
        /// </summary>
        public long TargetLocationId
        {
            get { return -TargetUserId; }
            set { TargetUserId = -value; }
        }

        /// <summary>
        /// The notification checks must run before the state fields are overwritten below, because
        /// they compare this unit's old states with the states in other.
        /// </summary>
        public void Update(UserEditContext user, Unit other)
        {
            UnitId = other.UnitId;
            OwnerUserId = other.OwnerUserId;
            TargetUserId = other.TargetUserId;
            TargetTypeId = other.TargetTypeId;

            // Moving forward before and not moving forward now means the unit reached its target.
            if (StateMovingForward != null && other.StateMovingForward == null)
            {
                user.Notifications.UnitArrivedToTarget(this);
            }

            // The unit was on the outbound side of its trip and the new snapshot is no longer
            // moving forward. The local notification is rescheduled from other, because this unit
            // still holds its old state here.
            if (StateMovingForward != null || StatePendingArrival != null || StateInTargetSector != null || StatePendingDepartureBack != null)
            {
                if (other.StateMovingForward == null)
                {
                    AppModel.LocalNotifications.ScheduleUnit(other);
                }
            }

            // A cleared moving-back state means the unit is home.
            if (StateMovingBack != null && other.StateMovingBack == null)
            {
                user.Notifications.UnitArrivedToOwner(this);
            }

            StateMovingForward = other.StateMovingForward;
            StateMovingBack = other.StateMovingBack;
            StateInTargetSector = other.StateInTargetSector;
            StatePendingArrival = other.StatePendingArrival;
            StatePendingDepartureBack = other.StatePendingDepartureBack;
            StateCanceling = other.StateCanceling;
            StateCancelationFailed = other.StateCancelationFailed;
            // Payloads are taken by reference from other. UsedBlackMarketItems and
            // CompensationBlackMarketItems keep their current values.
            TradingPayload = other.TradingPayload;
            TradingOfferPayload = other.TradingOfferPayload;
            TroopsPayload = other.TroopsPayload;
            // Enqueued only after every field is copied, so listeners see the merged state.
            user.Units.OnUnitStateChanged.Enqueue(this);
        }

        /// <summary>
        /// Combines the fields with the multiply-by-397-then-xor pattern. A null state or payload
        /// contributes 0. The two black market item lists are not included.
        /// </summary>
        public int CalcHash()
        {
            int hash = UnitId.GetHashCode();
            hash = (hash * 397) ^ OwnerUserId.GetHashCode();
            hash = (hash * 397) ^ TargetUserId.GetHashCode();
            hash = (hash * 397) ^ ((int)TargetTypeId);
            hash = (hash * 397) ^ (StateMovingForward == null ? 0 : StateMovingForward.GetHashCode());
            hash = (hash * 397) ^ (StateMovingBack == null ? 0 : StateMovingBack.GetHashCode());
            hash = (hash * 397) ^ (StateInTargetSector == null ? 0 : StateInTargetSector.GetHashCode());
            hash = (hash * 397) ^ (StatePendingArrival == null ? 0 : StatePendingArrival.GetHashCode());
            hash = (hash * 397) ^ (StatePendingDepartureBack == null ? 0 : StatePendingDepartureBack.GetHashCode());
            hash = (hash * 397) ^ (StateCanceling == null ? 0 : StateCanceling.GetHashCode());
            hash = (hash * 397) ^ (StateCancelationFailed == null ? 0 : StateCancelationFailed.GetHashCode());
            hash = (hash * 397) ^ (TradingPayload == null ? 0 : TradingPayload.GetHashCode());
            hash = (hash * 397) ^ (TradingOfferPayload == null ? 0 : TradingOfferPayload.GetHashCode());
            hash = (hash * 397) ^ (TroopsPayload == null ? 0 : TroopsPayload.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Clears only the state fields; payloads stay as they are.
        /// </summary>
        private void ResetState()
        {
            StateMovingForward = null;
            StateMovingBack = null;
            StateInTargetSector = null;
            StatePendingArrival = null;
            StatePendingDepartureBack = null;
            StateCanceling = null;
            StateCancelationFailed = null;
        }

        public void WaitArrival()
        {
            ResetState();
            StatePendingArrival = new UnitStatePendingArrival();
        }

        public void StayInSector()
        {
            ResetState();
            StateInTargetSector = new UnitStateInSector();
        }

        /// <summary>
        /// Also records OriginalTravelTime, which TravelTime and Progress read. For example,
        /// departing at 12:00 with a 10-minute span gives an arrival time of 12:10.
        /// </summary>
        public void MoveBack(DateTime departureTime, TimeSpan timespan, bool hideInBunker = false)
        {
            ResetState();
            StateMovingBack = new UnitStateMoving
            {
                DepartureTime = departureTime,
                ArrivalTime = departureTime + timespan,
                HideInBunker = hideInBunker,
                OriginalTravelTime = timespan,
            };
        }

        /// <summary>
        /// Unlike MoveBack, this leaves OriginalTravelTime and HideInBunker unset on the new state.
        /// </summary>
        public void MoveForward(DateTime departureTime, TimeSpan timespan)
        {
            ResetState();
            StateMovingForward = new UnitStateMoving
            {
                DepartureTime = departureTime,
                ArrivalTime = departureTime + timespan,
            };
        }

        public void ResetPayloads()
        {
            TradingPayload = null;
            TradingOfferPayload = null;
            TroopsPayload = null;
        }

        /// <summary>
        /// Needs an existing TroopsPayload, since oldPayload is dereferenced. It keeps the old
        /// Order and ignores the Order of the incoming payload. The payload object is replaced
        /// rather than edited.
        /// </summary>
        public void MergeTroopsPayload(TroopsPayload payload)
        {
            TroopsPayload oldPayload = TroopsPayload;
            TroopsPayload = new TroopsPayload
            {
                Order = oldPayload.Order,
                Troops = Troops.Troops.AddTroops(oldPayload.Troops, payload.Troops)
            };
        }

        /// <summary>
        /// Adds to a Troops built from the old payload's troops instead of calling AddTroops on
        /// oldPayload.Troops directly. It then wraps the result in a new payload that keeps the old
        /// Order.
        /// </summary>
        public void MergeTroopsPayload(Troops.Troops troops)
        {
            TroopsPayload oldPayload = TroopsPayload;
            Troops.Troops newTroops = new Troops.Troops(oldPayload.Troops);
            newTroops.AddTroops(troops);
            TroopsPayload = new TroopsPayload
            {
                Order = oldPayload.Order,
                Troops = newTroops
            };
        }

        /// <summary>
        /// Clears all three payloads first, so the unit carries only the one just set.
        /// </summary>
        public void SetPayload(TradingPayload payload)
        {
            ResetPayloads();
            TradingPayload = payload;
        }

        public void SetPayload(TroopsPayload payload)
        {
            ResetPayloads();
            TroopsPayload = payload;
        }

        /// <summary>
        /// Needs a non-null TradingPayload. It keeps the caravan count and speed but drops
        /// Resources and DrawingPart, again by creating a new payload object.
        /// </summary>
        public void FlushTradingPayload()
        {
            TradingPayload oldPayload = TradingPayload;
            TradingPayload = new TradingPayload
            {
                NumberOfCaravans = oldPayload.NumberOfCaravans,
                CaravanSpeed = oldPayload.CaravanSpeed,
                Resources = null,
                DrawingPart = null,
            };
        }

        /// <summary>
        /// If both moving states were set, the forward one would win. The same precedence applies
        /// in TravelTime and DepartureTime.
        /// </summary>
        public DateTime? ArrivalTime
        {
            get
            {
                if (StateMovingForward != null) return StateMovingForward.ArrivalTime;
                if (StateMovingBack != null) return StateMovingBack.ArrivalTime;
                return null;
            }
        }

        public TimeSpan? TravelTime
        {
            get
            {
                if (StateMovingForward != null) return StateMovingForward.OriginalTravelTime;
                if (StateMovingBack != null) return StateMovingBack.OriginalTravelTime;
                return null;
            }
        }

        private DateTime? DepartureTime
        {
            get
            {
                if (StateMovingForward != null) return StateMovingForward.DepartureTime;
                if (StateMovingBack != null) return StateMovingBack.DepartureTime;
                return null;
            }
        }

        /// <summary>
        /// Whole-percent progress of the current trip, or null when the unit is not moving.
        /// Example: with a 600 s travel time and 150 s left, the result is 100 * (1 - 150/600) =
        /// 75. A past arrival gives 100. Less than one second left also gives 100, because the cast
        /// truncates the remaining time to 0.
        /// </summary>
        public int? Progress
        {
            get
            {
                if (ArrivalTime == null || TravelTime == null) return null;
                DateTime now = AppModel.ServerTime.UtcNow;
                if (now > ArrivalTime.Value) return 100;

                double leftTimeSeconds = (ArrivalTime.Value - now).TotalSeconds;
                if ((int)leftTimeSeconds == 0) return 100;

                double travelTimeSeconds = TravelTime.Value.TotalSeconds;
                return (int)(100 * (1.0 - leftTimeSeconds / travelTimeSeconds));
            }
        }

        /// <summary>
        /// Same calculation as Progress, but as a fraction: the 600 s / 150 s example gives 0.75.
        /// </summary>
        public float? ProgressNormalized
        {
            get
            {
                if (ArrivalTime == null || TravelTime == null) return null;
                DateTime now = AppModel.ServerTime.UtcNow;
                if (now > ArrivalTime.Value) return 1f;

                double leftTimeSeconds = (ArrivalTime.Value - now).TotalSeconds;
                if ((int)leftTimeSeconds == 0) return 1f;

                double travelTimeSeconds = TravelTime.Value.TotalSeconds;
                return (float)(1.0 - leftTimeSeconds / travelTimeSeconds);
            }
        }

        /// <summary>
        /// Not clamped, so it turns negative once the arrival time has passed.
        /// </summary>
        public TimeSpan? LeftTime
        {
            get { return ArrivalTime == null ? (TimeSpan?)null : (ArrivalTime.Value - AppModel.ServerTime.UtcNow); }
        }

        /// <summary>
        /// True only within the first minute after departure. A departure 30 s ago gives true; 60 s
        /// or more gives false. Trading units are refused when unit settings exist and disable
        /// trading cancellation. Missing settings do not block cancellation.
        /// </summary>
        public bool IsCancelable
        {
            get
            {
                if (DepartureTime == null) return false;
                bool isTrading = TradingPayload != null;
                UnitSettings unitSettings = AppModel.Settings.Features.Unit;
                if (isTrading && unitSettings != null && !unitSettings.TradingUnitCancellationEnabled) return false;
                TimeSpan delta = TimeSpan.FromMinutes(1);
                var sinceLaunched = (AppModel.ServerTime.UtcNow - DepartureTime);
                return sinceLaunched != null && sinceLaunched.Value < delta;
            }
        }

        /// <summary>
        /// Requires at least one minute left until arrival; exactly 60 s still counts.
        /// </summary>
        public bool EnoughTimeForBoost
        {
            get
            {
                if (ArrivalTime == null) return false;
                TimeSpan delta = TimeSpan.FromMinutes(1);
                var left = (ArrivalTime - AppModel.ServerTime.UtcNow);
                return left != null && left.Value >= delta;
            }
        }
    }
}
