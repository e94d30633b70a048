/*
 * Answers queries about the signed-in user's units and their movement. It filters units by
 * payload, direction, sector and owner, sums troop counts, and computes travel speeds and
 * durations. It also checks cancellation, daily incoming resource limits, army size limits and
 * dynamic mine occupation. The constructor keeps references to the world, known-users and
 * construction data parts of the user's game data, plus the UserWrapper that supplies raids,
 * alliance, skills, VIP, technologies, experience and locations. Most filters compare a unit's
 * owner and target ids against AppModel.UserId, so results depend on who is signed in. The public
 * GetTimeSpan overloads all funnel into one static routine that turns distance and speed into a
 * clamped duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Raids.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Model.Base.Gameplay.Units
{
    /// <summary>
    /// Abstract base that exposes queries over the unit list; a derived class builds it through the
    /// protected constructor and may add more behavior.
    /// </summary>
    public abstract class UnitWrapperReadOnly
    {
        /// <summary>
        /// A raid location the user has not yet won, with a level no higher than this, is reached
        /// in FastRaidLocationTime instead of the distance-based time.
        /// </summary>
        private const int FastRaidLocationMaxLevel = 5;
        private static readonly TimeSpan FastRaidLocationTime = TimeSpan.FromSeconds(10d);
        /// <summary>
        /// Stored once in the constructor; every query reads units and counters through these
        /// references rather than going back to the User object.
        /// </summary>
        protected readonly UserWorldData WorldData;
        protected readonly KnownUsersData KnownUsersData;
        protected readonly ConstructionData ConstructionData;
        protected readonly UserWrapper User;

        /// <summary>
        /// Each event is created with its own "Units." prefixed name; nothing in this class raises
        /// them.
        /// </summary>
        public UserEvent<Unit> OnUnitAdded = new UserEvent<Unit>("Units.OnUnitAdded");
        public UserEvent<Unit> OnUnitRemoved = new UserEvent<Unit>("Units.OnUnitRemoved");
        public UserEvent<Unit> OnUnitStateChanged = new UserEvent<Unit>("Units.OnUnitStateChanged");
        public UserEvent OnMapPosChanged = new UserEvent("Units.OnMapPosChanged");

        protected UnitWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            // Each data part goes through MustBeUpdatable before it is stored.
            WorldData = user.GameData.WorldData.MustBeUpdatable();
            KnownUsersData = user.GameData.KnownUsersData.MustBeUpdatable();
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            User = userWrapper;
        }

        /// <summary>
        /// List&lt;T&gt;.AsReadOnly wraps the live list, so callers cannot add or remove units
        /// through it but still see later changes.
        /// </summary>
        public IEnumerable<Unit> Get() { return WorldData.Units.AsReadOnly(); }

        public int RobberyCounter { get { return WorldData.RobberyCounter; } }
        public double CaravanCapacity { get { return ConstructionData.CaravanCapacity; } }
        public double CaravanSpeed { get { return ConstructionData.CaravanSpeed; } }
        public DateTime? NextAvailableRobberyDate { get { return WorldData.NextAvailableRobberyDate; } }

        /// <summary>
        /// Returns the first unit in list order that targets targetId with an occupation order and
        /// is currently stationed in the target sector, or null. The owner is not checked, so an
        /// occupation by any user matches.
        /// </summary>
        public Unit FindOccupantUnit(long targetId)
        {
            return WorldData.Units.Find(unit => unit.TargetUserId == targetId &&
                                                unit.TroopsPayload != null &&
                                                unit.TroopsPayload.Order == TroopsOrderId.Occupation &&
                                                unit.StateInTargetSector != null);
        }

        /// <summary>
        /// Matches only the current user's own troops, sent with a bunker order to the user's own
        /// sector and already stationed there; returns null if none exists.
        /// </summary>
        public Unit FindInBunkerUnit()
        {
            return WorldData.Units.Find(unit => unit.StateInTargetSector != null &&
                                                unit.TroopsPayload != null &&
                                                unit.TroopsPayload.Order == TroopsOrderId.Bunker &&
                                                unit.OwnerUserId == AppModel.UserId &&
                                                unit.TargetUserId == AppModel.UserId &&
                                                unit.TargetTypeId == MapObjectTypeId.UserOrLocation);
        }

        /// <summary>
        /// Returns the first stationed unit for the exact owner and target pair, whatever its
        /// payload or order; null when none matches.
        /// </summary>
        public Unit FindInSectorUnit(long ownerUserId, long targetUserId)
        {
            return WorldData.Units
                .FirstOrDefault(unit => unit.StateInTargetSector != null &&
                                        unit.OwnerUserId == ownerUserId && unit.TargetUserId == targetUserId);
        }

        /// <summary>
        /// Builds a new list on each call with every stationed unit owned by the current user, in
        /// any sector and with any payload.
        /// </summary>
        public List<Unit> FindInSectorUnits()
        {
            var units = new List<Unit>();
            foreach (Unit unit in WorldData.Units)
            {
                if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null)
                    units.Add(unit);
            }
            return units;
        }

        /// <summary>
        /// Location targets are stored with negative ids, so the key is the negated id. For
        /// example, a TargetUserId of -42 is keyed as 42. If two units share a location, the later
        /// one in the list replaces the earlier.
        /// </summary>
        public Dictionary<long, Unit> FindInLocationUnits()
        {
            var units = new Dictionary<long, Unit>();
            foreach (Unit unit in WorldData.Units)
            {
                if (unit.TargetIsLocation && unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null)
                    units[-unit.TargetUserId] = unit;
            }
            return units;
        }

        /// <summary>
        /// Returns positive location ids for the user's stationed occupation units. Duplicate ids
        /// are kept if several units occupy the same location.
        /// </summary>
        public List<long> FindOccupatedLocationIds()
        {
            var locations = new List<long>();
            foreach (Unit unit in WorldData.Units)
            {
                if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null &&
                    unit.TroopsPayload.Order == TroopsOrderId.Occupation && unit.TargetIsLocation)
                    locations.Add(Math.Abs(unit.TargetUserId));
            }
            return locations;
        }

        /// <summary>
        /// Uses the same filter as FindOccupatedLocationIds, but keys each unit by the absolute
        /// location id. A later unit at the same location overwrites an earlier one.
        /// </summary>
        public Dictionary<long, Unit> FindInOccupatedLocationUnits()
        {
            var units = new Dictionary<long, Unit>();
            foreach (Unit unit in WorldData.Units)
            {
                if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null &&
                    unit.TroopsPayload.Order == TroopsOrderId.Occupation && unit.TargetIsLocation)
                    units[Math.Abs(unit.TargetUserId)] = unit;
            }
            return units;
        }

        /// <summary>
        /// Linear search by id; returns null when the id is unknown.
        /// </summary>
        public Unit GetUnit(long id)
        {
            return WorldData.Units.FirstOrDefault(u => u.UnitId == id);
        }

        /// <summary>
        /// Starts from every unit and drops it on the first exclusion test it fails. A flag bit
        /// that is absent from a filter argument enables the exclusion tied to it; a bit that is
        /// present disables that exclusion. The defaults therefore admit as much as each enum's Any
        /// value contains. Other users' reconnaissance units are always dropped.
        /// </summary>
        public List<Unit> GetUnits(UnitFilterTypeId unitType = UnitFilterTypeId.Any,
            UnitFilterStateId unitState = UnitFilterStateId.Any,
            UnitFilterOwnerId unitOwner = UnitFilterOwnerId.Any,
            TroopsOrderId troopsOrder = TroopsOrderId.All)
        {
            var units = new List<Unit>();
            foreach (Unit unit in WorldData.Units)
            {
                if (unit.OwnerUserId != AppModel.UserId)
                {
                    if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Intelligence)
                        continue;
                }
                // Without the Trading bit, caravans are dropped. Without the Troops bit on the
                // next test, troop units are dropped.
                if ((unitType & UnitFilterTypeId.Trading) != UnitFilterTypeId.Trading)
                {
                    if (unit.TradingPayload != null)
                        continue;
                }
                if ((unitType & UnitFilterTypeId.Troops) != UnitFilterTypeId.Troops)
                {
                    if (unit.TroopsPayload != null)
                        continue;
                }
                // "Incoming" covers the user's own units heading home (moving back or waiting to
                // depart back) and other users' non-bunker troops moving toward this user.
                if ((unitState & UnitFilterStateId.Incoming) != UnitFilterStateId.Incoming)
                {
                    if (unit.OwnerUserId == AppModel.UserId && (unit.StateMovingBack != null || unit.StatePendingDepartureBack != null))
                        continue;
                    if (unit.TargetUserId == AppModel.UserId && unit.StateMovingForward != null &&
                        unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker)
                        continue;
                }
                // "Outgoing" covers the user's own units moving forward and other users'
                // non-bunker troops leaving this user. A unit in StatePendingArrival is tested
                // here even when Outgoing is requested.
                if ((unitState & UnitFilterStateId.Outgoing) != UnitFilterStateId.Outgoing ||
                    unit.StatePendingArrival != null)
                {
                    if (unit.OwnerUserId == AppModel.UserId && unit.StateMovingForward != null)
                        continue;
                    if (unit.TargetUserId == AppModel.UserId && unit.StateMovingBack != null &&
                        unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker)
                        continue;
                    // Troop units that include support from the current user are dropped in this
                    // branch, even when owned by someone else.
                    if (unit.TroopsPayload != null && unit.TroopsPayload.IsSupportedBy(AppModel.UserId))
                        continue;
                }
                // Without InThisSector, troops stationed in the current user's own sector are
                // dropped. Stationed caravans are unaffected.
                if ((unitState & UnitFilterStateId.InThisSector) != UnitFilterStateId.InThisSector &&
                    unit.TargetUserId == AppModel.UserId && unit.StateInTargetSector != null &&
                    unit.TroopsPayload != null)
                    continue;
                // Without InOtherSector, any unit stationed in another sector is dropped,
                // including the user's own.
                if ((unitState & UnitFilterStateId.InOtherSector) != UnitFilterStateId.InOtherSector &&
                    unit.TargetUserId != AppModel.UserId && unit.StateInTargetSector != null)
                    continue;
                if ((unitOwner & UnitFilterOwnerId.ThisUser) != UnitFilterOwnerId.ThisUser &&
                    unit.OwnerUserId == AppModel.UserId)
                    continue;
                // Other users' units count as allies when they carry trade goods, or when they are
                // reinforcement troops the current user does not support.
                if ((unitOwner & UnitFilterOwnerId.Ally) != UnitFilterOwnerId.Ally &&
                    unit.OwnerUserId != AppModel.UserId &&
                    (unit.TradingPayload != null ||
                     (unit.TroopsPayload != null && !unit.TroopsPayload.IsSupportedBy(AppModel.UserId) &&
                      unit.TroopsPayload.Order == TroopsOrderId.Reinforcement)))
                    continue;
                // Other users' units count as enemies when they are non-reinforcement troops the
                // current user does not support. Units the user supports match neither the ally
                // test nor the enemy test.
                if ((unitOwner & UnitFilterOwnerId.Enemy) != UnitFilterOwnerId.Enemy &&
                    unit.OwnerUserId != AppModel.UserId && unit.TroopsPayload != null &&
                    !unit.TroopsPayload.IsSupportedBy(AppModel.UserId) &&
                    unit.TroopsPayload.Order != TroopsOrderId.Reinforcement)
                    continue;
                // TroopsOrderId.All keeps every order. Trading units are never filtered by order
                // because they have no TroopsPayload.
                if (unit.TroopsPayload != null && troopsOrder != unit.TroopsPayload.Order &&
                    troopsOrder != TroopsOrderId.All)
                    continue;
                units.Add(unit);
            }
            return units;
        }

        /// <summary>
        /// For the user's own units, all payload troops are added. For other users' units, only the
        /// share this user contributed through GetSupportTroops is added. Units without troops are
        /// skipped.
        /// </summary>
        public Troops.Troops UnitsToTroops(UserReadContext cx, List<Unit> units)
        {
            var troops = new Troops.Troops();
            foreach (Unit unit in units)
            {
                if (unit.TroopsPayload == null)
                    continue;
                if (unit.OwnerUserId == AppModel.UserId)
                {
                    troops.AddTroops(unit.TroopsPayload.Troops);
                    continue;
                }
                SupportTroops supportTroops = unit.TroopsPayload.GetSupportTroops(AppModel.UserId);
                if (supportTroops != null)
                    troops.AddTroops(supportTroops.Troops);
            }
            return troops;
        }

        /// <summary>
        /// Decides whether the trip is fast and then delegates. Example: with MaxWonLevel 2, a
        /// level 3 raid location returns 10 seconds outright, while a level 6 one gets fast travel.
        /// Negative target ids, which are locations, are always fast. A user target is fast only
        /// for no payload, reinforcement or return, and only for a friend or a qualifying alliance
        /// member.
        /// </summary>
        public TimeSpan GetTimeSpan(TroopsPayload payload, long targetId, MapObjectTypeId targetTypeId, MapPos from,
            MapPos to, bool includingBunkerTroops = false)
        {
            bool fastMoving = false;
            if (targetTypeId == MapObjectTypeId.RaidLocation)
            {
                RaidLocation raidLocation = User.Raid[targetId];
                int maxWonLevel = User.Raid.MaxWonLevel;
                if (raidLocation != null && raidLocation.Level > maxWonLevel && raidLocation.Level <= FastRaidLocationMaxLevel)
                    return FastRaidLocationTime;
                fastMoving = true;
            }
            else if (targetId < 0)
            {
                fastMoving = true;
            }
            else if (targetTypeId == MapObjectTypeId.UserOrLocation)
            {
                if (payload == null || payload.Order == TroopsOrderId.Reinforcement ||
                    payload.Order == TroopsOrderId.Return)
                {
                    // A null friend list leaves fastMoving false, and the alliance check is then
                    // tried.
                    if (KnownUsersData.FriendUserIds != null)
                        fastMoving = KnownUsersData.FriendUserIds.Contains(targetId);
                    if (!fastMoving && User.Alliance.HasAlliance)
                    {
                        AllianceMemberRankId? rank = User.Alliance.UserRankId;
                        // Both the current user's rank and the target member's rank must be
                        // numerically below Recruit. A missing rank disables the alliance
                        // shortcut.
                        if (rank.HasValue && rank < AllianceMemberRankId.Recruit)
                            fastMoving = User.Alliance.Membership.Members.Any(m => m.RankId < AllianceMemberRankId.Recruit && m.UserId == targetId);
                    }
                }
            }
            return GetTimeSpan(payload, from, to, fastMoving, includingBunkerTroops);
        }

        /// <summary>
        /// Caravans travel at the payload's own CaravanSpeed rather than a speed derived from
        /// troops.
        /// </summary>
        public TimeSpan GetTimeSpan(TradingPayload payload, MapPos from, MapPos to, bool fastMoving,
            bool includingBunkerTroops)
        {
            return GetTimeSpan(from, to, payload.CaravanSpeed, fastMoving, includingBunkerTroops);
        }

        private TimeSpan GetTimeSpan(TroopsPayload payload, MapPos from, MapPos to, bool fastMoving,
            bool includingBunkerTroops)
        {
            // With no payload, GetSpeed on empty troops returns double.MaxValue. The computed time
            // then rounds to zero and ends up at the one-minute floor.
            double speed = payload != null ? GetSpeed(payload) : GetSpeed(new Troops.Troops());
            return GetTimeSpan(from, to, speed, fastMoving, includingBunkerTroops);
        }

        /// <summary>
        /// Converts distance over speed, scaled by the feature coefficient, into minutes. For
        /// example, distance 300 at speed 10 with coefficient 1 gives 30 minutes. Bunker time is
        /// added next, then the result is capped at 24 hours. A fast trip is divided by 24, so 48
        /// computed hours become 24 and then 1 hour. The one-minute floor is applied last, so even
        /// fast trips never go below it.
        /// </summary>
        private static TimeSpan GetTimeSpan(MapPos from, MapPos to, double speed, bool fastMoving,
            bool includingBunkerTroops)
        {
            double value = GetDistance(from, to);
            TimeSpan timeSpan = TimeSpan.FromMinutes(value / (speed * AppModel.Settings.Features.UnitSpeedCoefficient));
            if (includingBunkerTroops)
                timeSpan = timeSpan.Add(StaticData.Current.BunkerUnitTime);
            if (timeSpan.TotalHours > 24d)
                timeSpan = TimeSpan.FromHours(24d);
            if (fastMoving)
                timeSpan = new TimeSpan(timeSpan.Ticks / 24);
            if (timeSpan.TotalMinutes < 1)
                timeSpan = TimeSpan.FromMinutes(1);
            return timeSpan;
        }

        /// <summary>
        /// Straight-line distance between map positions; for example, (0,0) to (3,4) gives 5.
        /// </summary>
        public static double GetDistance(MapPos pos1, MapPos pos2)
        {
            return GetDistance(new MapPosStruct(pos1), new MapPosStruct(pos2));
        }

        public static double GetDistance(MapPosStruct pos1, MapPosStruct pos2)
        {
            double x = (pos2.X - pos1.X);
            double y = (pos2.Y - pos1.Y);
            return Math.Sqrt(x*x + y*y);
        }

        /// <summary>
        /// The slowest unit sets the speed. The own troops' minimum is passed on as the starting
        /// ceiling for each support group, so the result is the minimum across all of them.
        /// </summary>
        public double GetSpeed(TroopsPayload payload)
        {
            double speed = GetSpeed(payload.Troops);
            if (payload.SupportTroops != null)
            {
                foreach (SupportTroops supportTroops in payload.SupportTroops)
                    speed = GetSpeed(supportTroops.Troops, speed);
            }
            return speed;
        }

        /// <summary>
        /// Each troop type's speed is its level 1 base speed times (1 + skill% / 100 + vip% / 100).
        /// For example, base 20 with a 10% skill bonus and a 5% VIP bonus gives 23. The lowest
        /// value below the incoming speed wins. Empty troops return the incoming speed unchanged,
        /// which is double.MaxValue by default.
        /// </summary>
        public double GetSpeed(Troops.Troops troops, double speed = double.MaxValue)
        {
            Dictionary<int, double> speedBonus = User.Skills.GetTroopsMovementSpeedBonus(troops.CountByType.Keys);
            double vipCarFastEnabled = User.Vip.GetSpeedBonus();
            foreach (KeyValuePair<int, long> kvp in troops.CountByType)
            {
                SceneObjectType type = StaticData.GetObjectType(kvp.Key);
                double currentSpeed = type.TroopsInfo.GetLevelInfo(1).Speed;
                double skillSpeed = 0;
                if (speedBonus != null)
                    skillSpeed += speedBonus[kvp.Key];
                currentSpeed *= 1 + skillSpeed/100 + vipCarFastEnabled/100;
                if (currentSpeed < speed)
                    speed = currentSpeed;
            }
            return speed;
        }

        /// <summary>
        /// Sums every type's count, casting each long count to int before adding.
        /// </summary>
        public int GetTroopsAmount(Dictionary<int, long> troopsDictionary)
        {
            int value = 0;
            foreach (KeyValuePair<int, long> kvp in troopsDictionary)
                value += (int) kvp.Value;
            return value;
        }

        /// <summary>
        /// Counts troops from all units that GetUnits classifies as troops stationed in this
        /// sector, with only the Ally owner bit set.
        /// </summary>
        public int GetAllyTroopsInSectorAmount()
        {
            int value = 0;
            List<Unit> allyTroops = GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector, UnitFilterOwnerId.Ally);
            if (allyTroops.Count == 0)
                return value;
            foreach (Unit troop in allyTroops)
            {
                foreach (KeyValuePair<int, long> kvp in troop.TroopsPayload.Troops.CountByType)
                    value += (int)kvp.Value;
            }
            return value;
        }

        /// <summary>
        /// Reads the given location's own world data rather than this user's. With onlyThisUser
        /// false, every stationed unit is counted whatever its owner.
        /// </summary>
        public int GetAllyTroopsInEmitterAmount(Location location, bool onlyThisUser)
        {
            int value = 0;
            List<Unit> allyTroops = location.GameData.WorldData.Units.Where(unit => unit.StateInTargetSector != null && (!onlyThisUser || unit.OwnerUserId == AppModel.UserId)).ToList();
            if (allyTroops.Count == 0)
                return value;
            foreach (Unit troop in allyTroops)
            {
                foreach (KeyValuePair<int, long> kvp in troop.TroopsPayload.Troops.CountByType)
                    value += (int)kvp.Value;
            }
            return value;
        }

        /// <summary>
        /// Sums the troops of the current user's own bunker units stationed in their sector.
        /// </summary>
        public int GetTroopsInBunkerAmount()
        {
            List<Unit> units = GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InThisSector,
                UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker);
            int value = 0;
            for (int i = 0; i < units.Count; i++)
                value += GetTroopsAmount(units[i].TroopsPayload.Troops.CountByType);
            return value;
        }

        public int GetMovingCaravansCount()
        {
            IEnumerable<Unit> caravans = GetMovingCaravans();
            return caravans.Count();
        }

        /// <summary>
        /// Lazily filtered; a caravan counts while moving out, moving back or being canceled.
        /// </summary>
        public IEnumerable<Unit> GetMovingCaravans()
        {
            return WorldData.Units.Where(
                u => u.OwnerUserId == AppModel.UserId && u.TradingPayload != null &&
                     (u.StateMovingBack != null || u.StateMovingForward != null || u.StateCanceling != null));
        }

        /// <summary>
        /// Counts other users' caravans in motion whose target is the current user.
        /// </summary>
        public int GetForeignCaravansCount()
        {
            return WorldData.Units.Count(u => u.TargetUserId == AppModel.UserId && u.TradingPayload != null &&
                                              (u.StateMovingBack != null || u.StateMovingForward != null ||
                                               u.StateCanceling != null));
        }

        public int GetMovingAttacksCount()
        {
            IEnumerable<Unit> attacks = GetMovingAttacks();
            return attacks.Count();
        }

        /// <summary>
        /// Counts the user's outgoing troop movements, including ones being canceled. Bunker moves,
        /// reconnaissance, trips targeting the user's own id and units with a target id of 0 are
        /// left out.
        /// </summary>
        public IEnumerable<Unit> GetMovingAttacks()
        {
            return WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId && u.TroopsPayload != null &&
                                              u.TroopsPayload.Order != TroopsOrderId.Bunker &&
                                              u.TroopsPayload.Order != TroopsOrderId.Intelligence &&
                                              u.OwnerUserId != u.TargetUserId && u.TargetUserId != 0 &&
                                              (u.StateMovingForward != null || u.StateCanceling != null));
        }

        /// <summary>
        /// Counts other users' reinforcement units that are moving forward or being canceled.
        /// </summary>
        public int GetMovingReinforcementCount()
        {
            return WorldData.Units.Count(u => u.OwnerUserId != AppModel.UserId && u.TroopsPayload != null &&
                                              u.TroopsPayload.Order == TroopsOrderId.Reinforcement &&
                                              (u.StateMovingForward != null || u.StateCanceling != null));
        }

        public int GetMovingReconCount()
        {
            IEnumerable<Unit> recons = GetMovingRecon();
            return recons.Count();
        }

        /// <summary>
        /// The user's own reconnaissance units that are moving forward or being canceled.
        /// </summary>
        public IEnumerable<Unit> GetMovingRecon()
        {
            return WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId && u.TroopsPayload != null &&
                                              u.TroopsPayload.Order == TroopsOrderId.Intelligence &&
                                              (u.StateMovingForward != null || u.StateCanceling != null));
        }

        /// <summary>
        /// Returns 0 when there is no data or no units. Otherwise it counts occupation units that
        /// are not returning and whose target note is a mine whose dynamic flag equals
        /// dynamicLocation. The mine at ignoreLocationId is excluded.
        /// </summary>
        public int GetOccupationMineTargetsCount(long ignoreLocationId, bool dynamicLocation)
        {
            if (WorldData == null || WorldData.Units == null || WorldData.Units.Count == 0)
                return 0;

            int mining = 0;
            foreach (Unit unit in WorldData.Units)
            {
                LocationNote locationNote = AppModel.LocationNotes[unit.TargetLocationId];
                if (locationNote == null || !locationNote.IsMine)
                    continue;
                if (unit.TargetIsLocation && unit.TroopsPayload.Order == TroopsOrderId.Occupation &&
                    unit.StateMovingBack == null && unit.TargetLocationId != ignoreLocationId &&
                    locationNote.MineInfo.IsDynamic == dynamicLocation)
                    mining++;
            }
            return mining;
        }

        /// <summary>
        /// Returns the part of each resource that would exceed its daily incoming limit, clamped at
        /// zero. For example, 500 money with 800 already received and a limit of 1000 leaves 300 to
        /// return. If Capacity() is zero or less, the input object itself is returned.
        /// </summary>
        public Resources GetResoucesAmountToReturn(Resources resources)
        {
            if (resources.Capacity() <= 0)
                return resources;
            double money = resources.Money + WorldData.IncomingResourcesToday.Money -
                           AppModel.Settings.Features.Unit.DailyIncomingMoneyLimit;
            double uranium = resources.Uranium + WorldData.IncomingResourcesToday.Uranium -
                             AppModel.Settings.Features.Unit.DailyIncomingUraniumLimit;
            double titanite = resources.Titanite + WorldData.IncomingResourcesToday.Titanite -
                              AppModel.Settings.Features.Unit.DailyIncomingTitaniteLimit;
            var value = new Resources(0, money, uranium, titanite);
            value.ThresholdMin(new Resources());
            return value;
        }

        /// <summary>
        /// True when any single resource would go past its limit; landing exactly on the limit is
        /// allowed.
        /// </summary>
        public bool IsDailyLimitExceeded(Resources resources)
        {
            return resources.Money + WorldData.IncomingResourcesToday.Money >
                   AppModel.Settings.Features.Unit.DailyIncomingMoneyLimit ||
                   resources.Uranium + WorldData.IncomingResourcesToday.Uranium >
                   AppModel.Settings.Features.Unit.DailyIncomingUraniumLimit ||
                   resources.Titanite + WorldData.IncomingResourcesToday.Titanite >
                   AppModel.Settings.Features.Unit.DailyIncomingTitaniteLimit;
        }

        /// <summary>
        /// Only forward-moving units not already canceling qualify. After CancelationPeriod has
        /// passed, the unit stays cancelable only if the cancel feature and its black market item
        /// both exist. For example, with a 5 minute period, a unit that left 7 minutes ago without
        /// the item cannot be canceled. Trading units also need trading cancellation enabled, and
        /// the item when cancellation is item-only.
        /// </summary>
        public bool IsCancelable(long unitId)
        {
            Unit unit = GetUnit(unitId);
            if (unit == null)
                return false;
            bool isTrading = unit.TradingPayload != null;
            if (isTrading && unit.TradingOfferPayload != null)
                return false; // exchange offers cannot be canceled in any case
            if (unit.StateMovingForward == null)
                return false;
            if (unit.StateMovingForward.Canceling)
                return false;
            DateTime time = AppModel.ServerTime.UtcNow;
            bool isItemEnabled = AppModel.Settings.Features.CancelUnitEnabled &&
                                 StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.CancelUnit) != null;
            TimeSpan timeSpan = AppModel.Settings.Features.Unit.CancelationPeriod;
            if (time - unit.StateMovingForward.DepartureTime >= timeSpan && !isItemEnabled)
                return false;
            UnitSettings unitSettings = AppModel.Settings.Features.Unit;
            if (isTrading)
            {
                if (!unitSettings.TradingUnitCancellationEnabled)
                    return false;
                if (unitSettings.TradingCancelationForItemOnly && !isItemEnabled)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the rounded money consumption of the troops is more negative than the
        /// applicable negative limit; otherwise it returns true. A limit of 0 disables the check.
        /// For example, an emitter limit of 100 with consumption -130.4 rounds to -130, which is
        /// below -100, so the result is false.
        /// </summary>
        public bool TroopsLimitIsReached(int target, TroopsPayload payload, Troops.Troops bunkerTroops = null)
        {
            LocationNote note = null;
            if (target < 0)
                note = AppModel.LocationNotes[-target];
            ArmySize limit = User.Technologies.GetArmySizeLimit();
            if (note != null && note.TowerInfo != null)
            {
                // Emitter limits are indexed by tower level minus one, so level 1 reads the first
                // entry.
                int emitterLimit = limit.EmitterLimits[note.TowerInfo.Level - 1];
                if (emitterLimit != 0)
                {
                    // Sums the payload troops (or empty troops when null) with every support group
                    // into a new Troops instance built at the start of the fold.
                    Troops.Troops troops = (payload.SupportTroops != null) 
                        ? payload.SupportTroops.Aggregate(new Troops.Troops(payload.Troops ?? new Troops.Troops()), (t, s) => { t.AddTroops(s.Troops); return t; })
                        : new Troops.Troops(payload.Troops);
                    if (bunkerTroops != null)
                        troops.AddTroops(bunkerTroops);
                    Resources consumption = NEventBase.CalculatePureTroopsConsumption(troops);
                    double value = Math.Round(consumption.Money);
                    if (value < -emitterLimit && Math.Abs(value) > double.Epsilon) //  сравнение чисел с плавающей точкой!!!
                        return false;
                }
            }
            else
            {
                int singleLimit = limit.SingleLimit;
                int coopLimit = limit.CooperativeMineLimit;
                // The single limit applies only when the payload carries no support troops. The
                // cooperative limit below applies only when it does.
                if (singleLimit != 0 && payload.SupportTroops == null)
                {
                    Resources resourses = new Resources();
                    if (payload.Troops != null)
                        resourses.Add(NEventBase.CalculatePureTroopsConsumption(payload.Troops));
                    if (bunkerTroops != null)
                        resourses.Add(NEventBase.CalculatePureTroopsConsumption(bunkerTroops));
                    double value = Math.Round(resourses.Money);
                    if (value < -singleLimit && Math.Abs(value) > double.Epsilon)
                        return false;
                    }
                if (coopLimit != 0 && payload.SupportTroops != null)
                {
                    Troops.Troops troops = payload.SupportTroops
                        .Aggregate(new Troops.Troops(payload.Troops), (t, s) => { t.AddTroops(s.Troops); return t; });
                    if (bunkerTroops != null)
                        troops.AddTroops(bunkerTroops);
                    Resources consumption = NEventBase.CalculatePureTroopsConsumption(troops);
                    double value = Math.Round(consumption.Money);
                    if (value < -coopLimit && Math.Abs(value) > double.Epsilon)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the raw limit for the target: the emitter level entry for a tower location,
        /// otherwise the cooperative or single limit.
        /// </summary>
        public int GetTroopsLimitConsumption(int target, bool isCooperativeAttack = false)
        {
            LocationNote note = null;
            if (target < 0)
                note = AppModel.LocationNotes[-target];
            ArmySize armyLimit = User.Technologies.GetArmySizeLimit();
            if (note != null && note.TowerInfo != null)
                return armyLimit.EmitterLimits[note.TowerInfo.Level - 1];
            return isCooperativeAttack ? armyLimit.CooperativeMineLimit : armyLimit.SingleLimit;
        }

        /// <summary>
        /// Users in the enemy list with an EditTime can always be attacked. Otherwise the target is
        /// refused only when it is under novice protection and the current user is not.
        /// </summary>
        public bool CanAttack(UserNote note)
        {
            if (KnownUsersData.EnemyUserData.Any(x => x.UserId == note.Id && x.EditTime != null))
                return true;
            if (AppModel.UserNotes.IsUserUnderNoviceProtection(note) && !User.Experience.IsUserUnderNoviceProtection())
                return false;
            return true;
        }

        public IEnumerable<Unit> GetDynamicMineAttackingUnits(long dynamicMineId)
        {
            return GetDynamicMineUnits(dynamicMineId, TroopsOrderId.Attack);

        }

        public IEnumerable<Unit> GetDynamicMineOccupationUnits(long dynamicMineId)
        {
            return GetDynamicMineUnits(dynamicMineId, TroopsOrderId.Occupation);
        }

        /// <summary>
        /// Returns null when the id is not a dynamic mine or its unit list is null. Otherwise it
        /// returns a lazy sequence of forward-moving units of the given order aimed at the mine,
        /// excluding the occupant's own. The mine must have an occupant, since Nullable.Value
        /// throws InvalidOperationException on null.
        /// </summary>
        public IEnumerable<Unit> GetDynamicMineUnits(long dynamicMineId, TroopsOrderId order)
        {
            if (!User.Locations.CheckDynamicMine(dynamicMineId))
                return null;

            Location location = User.Locations[dynamicMineId];
            if (location.GameData.WorldData.Units == null)
                return null;

            long occupantUserId = location.GameData.OccupantUserId.Value;
            return location.GameData.WorldData.Units.Where(x => x.StateMovingForward != null && x.TargetLocationId == dynamicMineId && x.OwnerUserId != occupantUserId && x.TroopsPayload != null && x.TroopsPayload.Order == order);
        }

        /// <summary>
        /// Returns true when the user's other dynamic mine occupations reach the limit. For
        /// example, a default of 2 plus a bonus of 1 gives 3, so 3 occupations yield true.
        /// </summary>
        public bool CanOccupyDynamicMine(long targetLocationId)
        {
            int additionalLocations = User.Experience.GetAdditionalOccupiedLocationsBonus();
            int limit = User.Locations.GetOccupiedMinesDefaultLimit() + additionalLocations;
            int mining = GetOccupationMineTargetsCount(targetLocationId, true);
            return mining >= limit;
        }

        /// <summary>
        /// Removes payloadToReturn's troops from the occupying unit's troops, then computes the
        /// remaining carrying capacity using the mine's per-type bonuses and resource coefficients.
        /// Returns true when collected resources exceed that capacity. For example, 500 collected
        /// against a remaining capacity of 400 gives true.
        /// </summary>
        public bool IsAllUnitsCaptured(long dynamicMineId, TroopsPayload  payloadToReturn)
        {
            if (!User.Locations.CheckDynamicMine(dynamicMineId))
                return false;

            var dynamicMine = User.Locations[dynamicMineId];

            var dynamicMineData = dynamicMine.GameData.MineData;
            Unit unit = User.Locations.GetOccupiedDynamicMineUnit(dynamicMine);
            double collectedResourcesAmount = User.Locations.GetDynamicMineCollectedResources(dynamicMine);
            var capacityBonusByTroopsTypeId = dynamicMineData.DynamicMineData.CapacityBonusByTroopsTypeId;
            var resourcesCoeffs = AppModel.DynamicMines.GetDynamicMinesResourcesCoeffs();
            var troopsAfterReturn = Troops.Troops.RemoveTroopsSafe(unit.TroopsPayload.Troops, payloadToReturn.Troops);
            double sumCapacity = troopsAfterReturn.GetTroopsCapacity(capacityBonusByTroopsTypeId, dynamicMineData.ResourceTypeId.Value, resourcesCoeffs);
            return collectedResourcesAmount > sumCapacity;
        }
    }
}
