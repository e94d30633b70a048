/*
 * Creates, stores and resolves the current user's units, moving troops, resources and drawing
 * parts between the user's stocks and a unit's payloads. Load and LoadInfo take payload contents
 * away from the user, and Unload and UnloadInfo give them back. Arrive picks a handler from the
 * payload kind, the direction of travel and whether the current user (AppModel.UserId) is the
 * owner or the target. Sent books trading transfers against per-user resource flows in
 * WorldData.ResourcesFlow, which cap how much can move between two users, and against daily
 * caravan counters. A robbery counter and a next-available date track robberies, with a limit that
 * vip and skill bonuses can raise.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Vip;
namespace Assets.Model.Base.Gameplay.Units
{
    public class UnitWrapper : UnitWrapperReadOnly
    {
        public UnitWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }


        /// <summary>
        /// Reads and writes WorldData directly, so setting it skips the clamping and date refresh
        /// done by IncRobberyCounter and DecRobberyCounter.
        /// </summary>
        public int RobberyCounter
        {
            get { return WorldData.RobberyCounter; }
            set { WorldData.RobberyCounter = value; }
        }

        public DateTime LastDateVipActivatorUsed
        {
            get { return WorldData.LastTimeVipActivatorUsed; }
            set { WorldData.LastTimeVipActivatorUsed = value; }
        }

        /// <summary>
        /// Null once the counter has reached the limit; RefreshNextAvailableRobberyDate clears it
        /// then.
        /// </summary>
        public DateTime? NextAvailableRobberyDate
        {
            get { return WorldData.NextAvailableRobberyDate; }
            set { WorldData.NextAvailableRobberyDate = value; }
        }

        /// <summary>
        /// Returns the user's bunker unit. When FindInBunkerUnit finds none, it builds one with an
        /// empty troops payload and a Bunker order, parks it in the sector and adds it, so
        /// OnUnitAdded fires.
        /// </summary>
        public Unit FindOrCreateInBunkerUnit()
        {
            Unit unit = FindInBunkerUnit();
            if (unit == null)
            {
                // Owner and target are both the current user, so CreateUnit gives this unit a
                // negative id.
                unit = CreateUnit(AppModel.UserId, AppModel.UserId, MapObjectTypeId.UserOrLocation);
                unit.SetPayload(new TroopsPayload
                {
                    Order = TroopsOrderId.Bunker,
                    Troops = new Troops.Troops()
                });
                unit.StayInSector();
                Add(unit);
            }
            return unit;
        }

        /// <summary>
        /// Throws ArgumentException unless the current user is the owner or the target. The id
        /// comes from pre-incrementing WorldData.LastUnitId and is negated when the unit targets
        /// the current user: with LastUnitId 41 an outgoing unit gets 42 and an incoming one gets
        /// -42. The unit is not stored; callers call Add.
        /// </summary>
        public Unit CreateUnit(long ownerUserId, long targetUserId, MapObjectTypeId targetTypeId = MapObjectTypeId.UserOrLocation)
        {
            if (AppModel.UserId != ownerUserId && AppModel.UserId != targetUserId)
            {
                throw new ArgumentException("userId");
            }
            long unitId = ++WorldData.LastUnitId;
            if (AppModel.UserId == targetUserId)
            {
                unitId = -unitId;
            }
            return new Unit
            {
                UnitId = unitId,
                OwnerUserId = ownerUserId,
                TargetUserId = targetUserId,
                TargetTypeId = targetTypeId
            };
        }

        /// <summary>
        /// Steps the counter back by one, so the next CreateUnit issues the same id again.
        /// </summary>
        public void DecrementLastUnitId()
        {
            WorldData.LastUnitId--;
        }

        /// <summary>
        /// Adding to WorldData.Units directly would skip the OnUnitAdded queue; Sent does both
        /// steps by hand when it drops a unit.
        /// </summary>
        public void Add(Unit unit)
        {
            WorldData.Units.Add(unit);
            OnUnitAdded.Enqueue(unit);
        }

        public void Remove(Unit unit)
        {
            WorldData.Units.Remove(unit);
            OnUnitRemoved.Enqueue(unit);
        }

        /// <summary>
        /// Attaches both payloads before the shared overload deducts their contents, so passing
        /// null for either skips that kind.
        /// </summary>
        public void Load(Unit unit, TroopsPayload troopsPayload, TradingPayload tradingPayload, Troops.Troops bunkerTroops =  null)
        {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId)
            {
                throw new InvalidOperationException("Unable to load unit");
            }
            unit.TroopsPayload = troopsPayload;
            unit.TradingPayload = tradingPayload;
            Load(unit,bunkerTroops);
        }

        /// <summary>
        /// Throws unless the current user is the owner or the target. A troops payload is taken
        /// from User.Troops, except the troops listed in bunkerTroops. A trading payload's
        /// resources and drawing part are taken from the user. A unit with no payloads changes
        /// nothing.
        /// </summary>
        public void Load(Unit unit, Troops.Troops bunkerTroops = null)
        {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId)
            {
                throw new InvalidOperationException("Unable to load unit");
            }
            if (unit.TroopsPayload != null)
            {
                LoadInfo(unit.TroopsPayload, bunkerTroops);
            }
            if (unit.TradingPayload != null)
            {
                LoadInfo(unit.TradingPayload);
            }
        }

        /// <summary>
        /// The reverse of Load. The troops payload's troops go back to User.Troops and its
        /// Resources are added through UnloadResources, which throws on negative values. The
        /// trading payload's goods go back through UnloadInfo.
        /// </summary>
        public void Unload(Unit unit)
        {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId)
            {
                throw new InvalidOperationException("Unable to unload unit");
            }
            if (unit.TroopsPayload != null)
            {
                UnloadInfo(unit.TroopsPayload);
                if (unit.TroopsPayload.Resources != null)
                {
                    UnloadResources(unit.TroopsPayload.Resources);
                }
            }
            if (unit.TradingPayload != null)
            {
                UnloadInfo(unit.TradingPayload);
            }
        }

        /// <summary>
        /// Merges the troops into the bunker unit, creating that unit if needed, then calls
        /// ResetPayloads on the unit. A unit without a troops payload is left as it is.
        /// </summary>
        public void UnloadToBunker(Unit unit)
        {
            var bunkerUnit = FindOrCreateInBunkerUnit();
            if (unit.TroopsPayload != null)
            {
                bunkerUnit.MergeTroopsPayload(unit.TroopsPayload);
                unit.ResetPayloads();
            }
        }

        public void UnloadResources(Resources resources)
        {
            // Negative money is checked on its own, besides IsNegative.
            if (resources == null || resources.IsNegative() || resources.Money < 0)
            {
                throw new ArgumentException("resources");
            }
            User.Resources.Add(resources);
        }

        /// <summary>
        /// Throws on null. Deducts the carried resources and drawing part from the user. A
        /// NumberOfCaravans of 0 means not yet set, so it is computed with GetCaravanUsage and the
        /// speed is taken from ConstructionData.CaravanSpeed; a nonzero count is kept as given.
        /// </summary>
        public void LoadInfo(TradingPayload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }
            if (payload.Resources != null)
            {
                User.Resources.Substract(payload.Resources);
            }
            if (payload.DrawingPart != null)
            {
                User.Drawings.RemoveDrawingPart(payload.DrawingPart);
            }
            if (payload.NumberOfCaravans == 0)
            {
                payload.NumberOfCaravans = GetCaravanUsage(payload);
                payload.CaravanSpeed = ConstructionData.CaravanSpeed;
            }
        }

        public void LoadInfo(TroopsPayload payload,Troops.Troops bunkerTroops=null)
        {
            // A Return order gets the same ArgumentNullException as a null payload.
            if (payload == null || payload.Troops == null || payload.Order == TroopsOrderId.Return)
            {
                throw new ArgumentNullException("payload");
            }
            // Works on a copy so the payload's troops stay intact. With 10 troops in the payload
            // and 4 in bunkerTroops, User.Troops loses 6.
            var troopsCopy = new Troops.Troops(payload.Troops);
            if (bunkerTroops != null)
            {
                troopsCopy.RemoveTroops(bunkerTroops);
            }
            User.Troops.RemoveTroops(troopsCopy);
        }

        public void UnloadInfo(TroopsPayload payload)
        {
            if (payload == null || payload.Troops == null)
            {
                throw new ArgumentNullException("payload");
            }
            User.Troops.AddTroops(payload.Troops);
        }

        public void UnloadInfo(TradingPayload payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }
            // Negative resources are skipped without error; the drawing part is still returned.
            if (payload.Resources != null && !payload.Resources.IsNegative())
            {
                User.Resources.Add(payload.Resources);
            }
            if (payload.DrawingPart != null)
            {
                User.Drawings.AddDrawingPart(payload.DrawingPart);
            }
        }

        public void Sent(Unit unit)
        {
            // Only the owner's return units that are pending departure reduce in-sector units;
            // any other unit skips that step.
            bool isPendingReturn = unit.OwnerUserId == AppModel.UserId && unit.StatePendingDepartureBack != null && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Return;
            List<Unit> inSectorUnits = isPendingReturn ? FindInSectorUnits() : new List<Unit>();
            // Only the first in-sector unit with the same owner and target is handled: the break
            // ends the loop after it, even when that unit's troops were already empty.
            foreach (Unit inSectorUnit in inSectorUnits)
            {
                if (inSectorUnit.TargetUserId != unit.TargetUserId || inSectorUnit.OwnerUserId != unit.OwnerUserId)
                {
                    continue;
                }
                if (!inSectorUnit.TroopsPayload.Troops.IsEmpty)
                {
                    inSectorUnit.TroopsPayload.Troops.RemoveTroops(unit.TroopsPayload.Troops);
                    // A sector unit left with no troops is dropped and announced through
                    // OnUnitRemoved, as Remove would do.
                    if (inSectorUnit.TroopsPayload.Troops.IsEmpty)
                    {
                        WorldData.Units.Remove(inSectorUnit);
                        OnUnitRemoved.Enqueue(inSectorUnit);
                    }
                }
                break;
            }
            // Units headed to a location skip flow and caravan accounting.
            if (unit.TargetIsLocation)
            {
                return;
            }
            bool loadedUnit = AppModel.UserId == unit.OwnerUserId;
            bool otherUnit = !loadedUnit;
            // Flows are kept per other party: the target when the current user sent the unit, the
            // owner otherwise.
            long recipientUserId = !loadedUnit ? unit.OwnerUserId : unit.TargetUserId;
            // Only trading units without an offer payload that are moving forward are booked
            // against a flow.
            if (!(unit.TradingPayload == null) && unit.TradingOfferPayload == null && unit.StateMovingForward != null)
            {
                UserResourceFlow flow = GetOrAddResourcesFlow(recipientUserId);
                // A drawing part is counted against the caravan limits before the resource check,
                // so a drawing-only payload is counted and then returns early.
                if (loadedUnit && unit.TradingPayload.DrawingPart != null)
                {
                    UpdateCaravansCounter(flow, unit.TradingPayload);
                }
                if (unit.TradingPayload.Resources == null)
                {
                    return;
                }
                // The sender books the amount as negative and the receiver as positive: 100 money
                // and 50 uranium give -150 for the owner and +150 for the target.
                Resources changedRes = Resources.Scale(unit.TradingPayload.Resources, !loadedUnit ? 1 : -1);
                // Only Money, Uranium and Titanite count. In the target view the call runs in safe
                // mode, so it clamps instead of throwing.
                double effectiveChange = ChangeResourcesFlow(flow, changedRes.Money + changedRes.Uranium + changedRes.Titanite, otherUnit);
                // A negative result is the overflow past the flow limit; the receiver shrinks the
                // carried resources by that amount.
                if (effectiveChange < 0f && otherUnit)
                {
                    TruncateResources(unit.TradingPayload.Resources, effectiveChange);
                }
                // Caravans for resources are counted only after ChangeResourcesFlow, so a
                // flow-limit exception leaves the counters unchanged.
                if (loadedUnit && unit.TradingPayload.Resources != null)
                {
                    UpdateCaravansCounter(flow, unit.TradingPayload);
                }
            }
        }

        /// <summary>
        /// True while the balance with userId stays above minus the limit: with a limit of 1000, a
        /// balance of -1000 blocks sending. CanRobResources checks the positive bound the same way.
        /// </summary>
        public bool CanSendResources(long userId)
        {
            UserResourceFlow flow = GetOrAddResourcesFlow(userId);
            double resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            return flow.GetResources(User.Normalization.Time) > -resourcesFlowLimit;
        }

        public bool CanRobResources(long userId)
        {
            UserResourceFlow flow = GetOrAddResourcesFlow(userId);
            double resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            return flow.GetResources(User.Normalization.Time) < resourcesFlowLimit;
        }

        /// <summary>
        /// New flows are inserted at index 0 and ShrinkResourcesFlowIfNeeded cuts from the end, so
        /// the flows created longest ago are dropped first; a lookup does not move a flow to the
        /// front.
        /// </summary>
        protected UserResourceFlow GetOrAddResourcesFlow(long userId)
        {
            var flow = GetResourcesFlow(userId);
            if (flow == null)
            {
                flow = new UserResourceFlow
                {
                    UserId = userId
                };
                WorldData.ResourcesFlow.Insert(0, flow);
                ShrinkResourcesFlowIfNeeded();
            }
            return flow;
        }

        private UserResourceFlow GetResourcesFlow(long userId)
        {
            foreach (var resourcesFlow in WorldData.ResourcesFlow)
            {
                if (resourcesFlow.UserId == userId)
                {
                    return resourcesFlow;
                }
            }
            return null;
        }

        private void ShrinkResourcesFlowIfNeeded()
        {
            int itemsLimit = StaticData.Current.KnownUsersData.ResourcesFlowItemsLimit;
            // Removing at index itemsLimit repeatedly trims the tail: with a limit of 3 and 5
            // items, indices 3 and 4 go.
            while (WorldData.ResourcesFlow.Count > itemsLimit)
            {
                WorldData.ResourcesFlow.RemoveAt(itemsLimit);
            }
        }

        /// <summary>
        /// A payload without resources counts as a drawing caravan and is checked only against the
        /// total daily limit. A resource caravan is checked against both the total limit and this
        /// flow's per-user limit. Every check runs before any increment, so an exception leaves the
        /// counters unchanged.
        /// </summary>
        public void UpdateCaravansCounter(UserResourceFlow flow, TradingPayload tradingPayload)
        {
            StaticKnownUsersData knownUsersData = StaticData.Current.KnownUsersData;
            bool isResourceTransfer = tradingPayload.Resources != null;
            if (!isResourceTransfer)
            {
                if (WorldData.DrawingCaravansSentToday >= knownUsersData.DrawingCaravansTotalDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_DrawingCaravansTotalDailyLimitReached, "Drawing caravans total daily limit reached");
                }
                WorldData.DrawingCaravansSentToday++;
            }
            else
            {
                if (WorldData.ResourceCaravansSentToday >= knownUsersData.ResourceCaravansTotalDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_ResourceCaravansTotalDailyLimitReached, "Resource caravans total daily limit reached");
                }
                if (flow.ResourceCaravansSentToday >= knownUsersData.ResourceCaravansUserDailyLimit)
                {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_ResourceCaravansUserDailyLimitReached, "Resource caravans user daily limit reached");
                }
                WorldData.ResourceCaravansSentToday++;
                flow.ResourceCaravansSentToday++;
            }
        }

        /// <summary>
        /// limitLeft is the limit minus the absolute value of the new balance. With a limit of
        /// 1000, a balance of 800 and a change of +300, limitLeft is -100. When safe is false this
        /// throws before anything is written. When safe is true it adds 300 and then -100, leaving
        /// 1000; a balance headed to -1100 gets +100 instead, leaving -1000. It returns limitLeft.
        /// </summary>
        public double ChangeResourcesFlow(UserResourceFlow flow, double resources, bool safe)
        {
            DateTime currentTime = User.Normalization.Time;
            double resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            double currentResources = flow.GetResources(currentTime);
            double limitLeft = resourcesFlowLimit - Math.Abs(currentResources + resources);
            if (!safe && limitLeft < 0f)
            {
                throw new ClientLogicException(ErrorCode.UserResourceFlow_LimitReached, "User resource flow limit reached");
            }
            flow.AddResources(currentTime, resources);
            if (limitLeft < 0f)
            {
                flow.AddResources(currentTime, currentResources + resources >= 0f ? limitLeft : (0f - limitLeft));
            }
            return limitLeft;
        }

        /// <summary>
        /// Scales the resources to fit the space left. With a capacity of 500 and limitLeft -100,
        /// the scale is 0.8. Scales below zero are applied as 0, but the unclamped value is
        /// returned.
        /// </summary>
        public static double TruncateResources(Resources res, double limitLeft)
        {
            double resCapacity = res.Capacity();
            double scale = (resCapacity + limitLeft) / resCapacity;
            res.Scale(scale >= 0 ? scale : 0);
            return scale;
        }

        /// <summary>
        /// Keeps the WorldData total of resources received today.
        /// </summary>
        public void IncIncomingResourcesCounter(Resources resources)
        {
            WorldData.IncomingResourcesToday.Add(resources);
        }

        public void DecIncomingResourcesCounter(Resources resources)
        {
            WorldData.IncomingResourcesToday.Substract(resources);
        }

        /// <summary>
        /// The conditions are tried in order and the first match wins; any other combination
        /// throws. The target view needs TargetTypeId UserOrLocation. A unit whose owner and target
        /// are both the current user goes to the target handlers for trading and forward troops,
        /// but to TroopsMovingBackOwner when coming back. A user who is neither owner nor target
        /// but supports the troops (IsSupportedBy) is handled like the owner.
        /// </summary>
        public void Arrive(Unit unit)
        {
            bool isTradingPayload = unit.TradingPayload != null;
            bool isTroopsPayload = unit.TroopsPayload != null;
            bool isMovingForward = unit.StateMovingForward != null;
            bool isMovingBack = unit.StateMovingBack != null;
            bool isOwnerView = AppModel.UserId == unit.OwnerUserId;
            bool isTargetView = (AppModel.UserId == unit.TargetUserId && unit.TargetTypeId == MapObjectTypeId.UserOrLocation);
            bool isForeignTroopsView = (!isOwnerView && !isTargetView && isTroopsPayload && unit.TroopsPayload.IsSupportedBy(AppModel.UserId));
            if (isTradingPayload && isMovingBack && isOwnerView && !isTargetView)
            {
                TradingMovingBackOwner(unit);
            }
            else if (isTradingPayload && isMovingForward && isOwnerView && !isTargetView)
            {
                TradingMovingForwardOwner(unit);
            }
            else if (isTradingPayload && isMovingForward && isTargetView)
            {
                TradingMovingForwardTarget(unit);
            }
            else if (isTroopsPayload && isMovingBack && isOwnerView)
            {
                TroopsMovingBackOwner(unit);
            }
            else if (isTroopsPayload && isMovingBack && isTargetView)
            {
                Troops_MovingBack_Target(unit);
            }
            else if (isTroopsPayload && isMovingForward && (isOwnerView || isForeignTroopsView) && !isTargetView)
            {
                TroopsMovingForwardOwner(unit);
            }
            else if (isTroopsPayload && isMovingForward && isTargetView)
            {
                TroopsMovingForwardTarget(unit);
            }
            else
            {
                throw new ArgumentException("unit");
            }
        }

        private void TradingMovingBackOwner(Unit unit)
        {
            Unload(unit);
            Remove(unit);
        }

        /// <summary>
        /// Posts the arrival message and flushes the payload. It then turns the unit back at the
        /// arrival time with the same travel duration, for example 10 minutes out gives 10 minutes
        /// back.
        /// </summary>
        private void TradingMovingForwardOwner(Unit unit)
        {
            User.Messages.TradingPayloadArrived(User.Normalization.Time, unit.OwnerUserId, unit.TargetUserId, unit.TradingPayload);
            unit.FlushTradingPayload();
            unit.MoveBack(unit.StateMovingForward.ArrivalTime, unit.StateMovingForward.ArrivalTime - unit.StateMovingForward.DepartureTime, false);
        }

        private void TradingMovingForwardTarget(Unit unit)
        {
            User.Messages.TradingPayloadArrived(User.Normalization.Time, unit.OwnerUserId, unit.TargetUserId, unit.TradingPayload);
            Unload(unit);
            Remove(unit);
        }

        /// <summary>
        /// Troops go to the bunker when the unit is flagged HideInBunker, when the map is not
        /// Active, or when the auto-move effect is on and the order is not already Bunker.
        /// Otherwise they return to User.Troops. In both cases the unit is removed.
        /// </summary>
        private void TroopsMovingBackOwner(Unit unit)
        {
            var isAutoMoveTroopsToBunkerEnabled = User.Effect.IsActiveEffectForCurrentUser(Effects.EffectTypeId.UserAutoMoveTroopsBunker); 
            var isTroopsBunkerOrder = unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker;
            if (unit.StateMovingBack.HideInBunker ||
                User.Map.StateId != MapStateId.Active ||
                (isAutoMoveTroopsToBunkerEnabled && isTroopsBunkerOrder == false))
            {
                UnloadToBunker(unit);
            }
            else
            {
                Unload(unit);
            }
            Remove(unit);
        }

        private void TroopsMovingForwardOwner(Unit unit)
        {
            unit.WaitArrival();
        }

        /// <summary>
        /// Only Bunker orders are resolved here. Troops join an existing bunker unit and this unit
        /// is removed. With no bunker unit, this unit itself stays in the sector.
        /// </summary>
        private void TroopsMovingForwardTarget(Unit unit)
        {
            var payload = unit.TroopsPayload;
            if(payload.Order!=TroopsOrderId.Bunker)
            {
                unit.WaitArrival();
                return;
            }
            var bunkerUnit = FindInBunkerUnit();
            if (bunkerUnit == null)
            {
                unit.StayInSector();
            }
            else
            {
                bunkerUnit.MergeTroopsPayload(unit.TroopsPayload);
                Remove(unit);
            }
        }

        /// <summary>
        /// The target view only drops the unit; nothing is unloaded.
        /// </summary>
        private void Troops_MovingBack_Target(Unit unit)
        {
            Remove(unit);
        }

        /// <summary>
        /// A drawing part always uses one caravan, whatever resources come with it. Otherwise the
        /// resources decide, and an empty payload uses 0.
        /// </summary>
        public int GetCaravanUsage(TradingPayload tradingUnitInfo)
        {
            if (tradingUnitInfo.DrawingPart != null)
            {
                return 1;
            }
            if (tradingUnitInfo.Resources != null)
            {
                return GetCaravanUsage(tradingUnitInfo.Resources);
            }
            return 0;
        }

        public int GetCaravanUsage(Resources res)
        {
            double any = res.GetAny();
            // Rounds up per caravan: 2500 with a capacity of 1000 needs 3 caravans. Near-zero
            // amounts need 0.
            return Math.Abs(any) < double.Epsilon ? 0 : (int)Math.Ceiling(any / ConstructionData.CaravanCapacity);
        }

        /// <summary>
        /// The limit is read once before the increment. After the refresh the counter is clamped to
        /// it: with a limit of 3, a counter of 2 becomes 3 and the next date is cleared.
        /// </summary>
        public void IncRobberyCounter(bool needRefresh= false)
        {
            int robberyLimit = GetCurrentUserRobberyLimit();
            WorldData.RobberyCounter++;
            RefreshNextAvailableRobberyDate(robberyLimit);
            if (WorldData.RobberyCounter >= robberyLimit)
            {
                WorldData.RobberyCounter = robberyLimit;
            }
        }

        /// <summary>
        /// Uses up one robbery. At 0 with a date still pending, it returns false and changes
        /// nothing. At 0 with no date, the counter is first refilled to the limit (3 becomes 2).
        /// The counter never goes below 0.
        /// </summary>
        public bool DecRobberyCounter(DateTime time)
        {
            int robberyLimit = GetCurrentUserRobberyLimit();
            if (WorldData.RobberyCounter <= 0)
            {
                if (WorldData.NextAvailableRobberyDate.HasValue)
                {
                    return false;
                }
                WorldData.RobberyCounter = robberyLimit;
            }
            WorldData.RobberyCounter--;
            if (WorldData.RobberyCounter < 0)
            {
                WorldData.RobberyCounter = 0;
            }
            RefreshNextAvailableRobberyDate(robberyLimit);
            return true;
        }

        public void RefreshNextAvailableRobberyDate()
        {
            RefreshNextAvailableRobberyDate(GetCurrentUserRobberyLimit());
        }

        /// <summary>
        /// At or above the limit there is no next date. Below it, the next date is one step of
        /// 24/limit hours (6 hours for a limit of 4) after the current time when no date is set, or
        /// after the current date. A current date still in the future is kept rather than pushed
        /// later.
        /// </summary>
        public void RefreshNextAvailableRobberyDate(int robberyLimit)
        {
            if (WorldData.RobberyCounter >= robberyLimit)
            {
                WorldData.NextAvailableRobberyDate = null;
            }
            else
            {
                DateTime currentTime = User.Normalization.Time;
                DateTime dateTime = !WorldData.NextAvailableRobberyDate.HasValue ? currentTime.AddHours(24d / robberyLimit) : WorldData.NextAvailableRobberyDate.Value.AddHours(24d / robberyLimit);
                if (WorldData.NextAvailableRobberyDate.HasValue && dateTime > WorldData.NextAvailableRobberyDate && WorldData.NextAvailableRobberyDate > currentTime)
                {
                    return;
                }
                WorldData.NextAvailableRobberyDate = dateTime;
            }
        }

        /// <summary>
        /// Saves both previous values into state for UndoRefreshNextAvailableDateByVip. The robbery
        /// date is refreshed only when IsCheatGrabFixed is set and the vip level has a nonzero
        /// RobberyCountBonus. The activator time is stamped in every case.
        /// </summary>
        public void RefreshNextAvailableDateByVip(VipUndoState state)
        {
            var vipLevel = User.Vip.VipLevel;
            var vipLevelInfo = StaticData.Current.VipData.GetVipLevelInfo(vipLevel);

            state.PrevLastDateVipActivatorUsed = WorldData.LastTimeVipActivatorUsed;
            state.PrevNextAvailableRobberyDate = WorldData.NextAvailableRobberyDate;

            if (AppModel.Settings.Features.IsCheatGrabFixed)
            {
                if (vipLevelInfo != null && vipLevelInfo.RobberyCountBonus != 0)
                {
                    User.Units.RefreshNextAvailableRobberyDate();
                }
            }
            WorldData.LastTimeVipActivatorUsed = User.Normalization.Time;
        }

        public void UndoRefreshNextAvailableDateByVip(VipUndoState state)
        {
            WorldData.LastTimeVipActivatorUsed = state.PrevLastDateVipActivatorUsed;
            WorldData.NextAvailableRobberyDate = state.PrevNextAvailableRobberyDate;
        }

        /// <summary>
        /// Without IsCheatGrabFixed only the static limit applies. With it, the vip bonus (when vip
        /// data exists) and the experience bonus (when skill data exists) are added: 3 + 1 + 2
        /// gives 6.
        /// </summary>
        public int GetCurrentUserRobberyLimit()
        {
            if (!AppModel.Settings.Features.IsCheatGrabFixed)
            {
                return StaticData.Current.KnownUsersData.UserRobberyLimit;
            }
            var knownUserData = StaticData.Current.KnownUsersData;
            var userRobberyLimit = knownUserData.UserRobberyLimit;

            if (User.Vip.HasData)
            {
                userRobberyLimit += User.Vip.GetRobberyCounterBonus();
            }

            if (User.Skills.HasSkillData)
            {
                userRobberyLimit += User.Experience.GetAdditionalRobberyCountBonus();
            }
            return userRobberyLimit;
        }
    }
}
