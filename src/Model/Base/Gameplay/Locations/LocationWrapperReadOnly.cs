/*
 * Reads the cached locations and derives mine, tower and dynamic-mine figures from them. Timed
 * mines are computed from found time, lifetime, last collection and AppModel.ServerTime. Dynamic
 * mines are computed from remaining resources, speed and the occupying unit's troop capacity, with
 * mining ending at the user's normalization time. Antigen transfer rates come from StaticData
 * tower tables. Subclasses fill the cache and radar fields and queue the two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;
using Json;
// ReSharper disable ForCanBeConvertedToForeach

namespace Assets.Model.Base.Gameplay.Locations
{
public abstract class LocationWrapperReadOnly
{
    /// <summary>
    /// AccountData supplies the level for GetTowerUpdateLimit, and GameData supplies
    /// NormalizationTime, which is where dynamic mining ends.
    /// </summary>
    protected UserAccount AccountData;
    protected UserGameData GameData;
    public static readonly TimeSpan UpdateTimeOut = TimeSpan.FromMinutes(15);

    public List<Location> CachedLocations { get; private set; }
    public int CachedRadarLevel { get; protected set; }
    public List<long> CachedRadarLocationsIds { get; protected set; }

    public DateTime RadarLocationsLastUpdate { get; protected set; }
    /// <summary>
    /// Linear scan that returns null for an uncached id rather than throwing.
    /// </summary>
    public Location this[long locationId]
    {
        get
        {
            return CachedLocations.FirstOrDefault(l => l.Id == locationId);
        }
    }

    public UserEvent RadarLocationLoaded = new UserEvent("LocationWrapper.RadarLocationLoaded");
    public UserEvent LocationsChanged = new UserEvent("LocationWrapper.LocationsChanged");

    protected LocationWrapperReadOnly(User user, SectorWrapper sector)
    {
        CachedLocations = new List<Location>();
        CachedRadarLevel = 0;
        GameData = user.GameData.MustBeUpdatable();
        AccountData = user.GameData.Account.MustBeUpdatable();
    }

    public Unit FindInSectorUnit(Location location, long ownerId, long targetId)
    {
        // Takes the first unit in the location's world data that is in the target sector, owned by
        // ownerId and aimed at targetId as a user or location. Returns null when none matches.
        return location.GameData.WorldData.Units.Find(u => u.StateInTargetSector != null && u.OwnerUserId == ownerId && u.TargetUserId == targetId && u.TargetTypeId == MapObjectTypeId.UserOrLocation);
    }

    public int GetTowerUpdateLimit()
    {
        // Level 50 itself already takes the above-50 limit.
        return AccountData.Level >= 50 ? StaticData.Current.AllianceData.MaximumTowerUpdatesAbove50Level : StaticData.Current.AllianceData.MaximumTowerUpdatesBelow50Level;
    }

    #region Mine

    /// <summary>
    /// Остаток ресурсов на шахте.
    /// </summary>
    public double GetMineRemainingResources(Location location)
    {
        // Returns the resources still to be produced until the stop time at the hourly rate, or 0
        // once stopped; e.g. 30 hours left at 10 per hour gives 300. The LocationNote overload
        // below does the same from MineInfo.
        var now = AppModel.ServerTime.UtcNow;
        var stopTime = GetMineStopTime(location);
        if (stopTime <= now)
            return 0;
        double totalHours = (stopTime - now).TotalHours;
        double resourcePerHour = GetMineResourcePerHour(location);
        return totalHours * resourcePerHour;
    }

    public double GetMineRemainingResources(LocationNote location)
    {
        var now = AppModel.ServerTime.UtcNow;
        var stopTime = GetMineStopTime(location);
        if (stopTime <= now)
            return 0;
        double totalHours = (stopTime - now).TotalHours;
        double resourcePerHour = GetMineResourcePerHour(location);
        return totalHours * resourcePerHour;
    }
    /// <summary>
    /// Заполненность буфера.
    /// </summary>
    public double GetMineResourceBufferFilledPercent(Location location)
    {
        LocationGameData gameData = location.GameData;
        double res;
        // With a nonzero limit, the fill is collected over limit, e.g. 250 of 500 gives 50. A zero
        // limit can't be a divisor, so elapsed hours since the last collection (or occupation
        // start) over 24 are used instead: 6 hours gives 25, and past 24 hours the value exceeds
        // 100.
        if (Math.Abs(gameData.MineData.CollectedResourceLimit) > double.Epsilon)
            res = GetMineResourceCollected(location) * 100.0 / gameData.MineData.CollectedResourceLimit;
        else
            res = gameData.MineData.LastCollectionTime.HasValue ? (AppModel.ServerTime.UtcNow - gameData.MineData.LastCollectionTime.Value).TotalHours * 100.0 / 24 : (AppModel.ServerTime.UtcNow - gameData.OccupationStartTime.Value).TotalHours * 100.0 / 24;

        return res;
    }

    /// <summary>
    /// Сколько собранно ресурсов.
    /// </summary>
    public double GetMineResourceCollected(Location location)
    {
        LocationGameData gameData = location.GameData;
        // Hours count only up to the stop time. The product is clamped to
        // 0..CollectedResourceLimit, so 30 hours at 10 per hour with a limit of 200 gives 200.
        double hours = GetMineHoursAfterLastCollection(location);
        double resourcePerHour = GetMineResourcePerHour(location);
        double res = hours * resourcePerHour;

        if (res > gameData.MineData.CollectedResourceLimit)
            res = gameData.MineData.CollectedResourceLimit;
        else if (res < 0)
            res = 0;

        return res;
    }

    /// <summary>
    /// Ресурсов в час.
    /// </summary>
    public double GetMineResourcePerHour(Location location)
    {
        LocationGameData gameData = location.GameData;
        // Spreads ResourceTotal evenly over the lifetime: 2400 over 10 days is 2400 / 240 = 10 per
        // hour. This is double division, so a zero lifetime gives infinity or NaN rather than an
        // exception.
        double totalHours = gameData.MineData.TimeToLiveDays * 24;
        return gameData.MineData.ResourceTotal / totalHours;
    }
    public double GetMineResourcePerHour(LocationNote location)
    {
        double totalHours = location.MineInfo.TimeToLiveDays * 24;
        return location.MineInfo.ResourceTotal / totalHours;
    }

    public double GetMineHoursAfterLastCollection(Location location)
    {
        var currentTime = GetMineCurrentCollectionTime(location);
        var collectionTime = GetMineLastCollectionTime(location);
        return (currentTime - collectionTime).TotalHours;
    }

    /// <summary>
    /// Время выполнения последней сборки.
    /// </summary>
    public DateTime GetMineNextMaxCollectionTime(Location location)
    {
        // Returns the earlier of the stop time and the moment the buffer fills; e.g. last
        // collection 08:00, a 10-hour period and stop at 14:00 give 14:00.
        DateTime lastCollectionTime = GetMineLastCollectionTime(location);
        DateTime nextCollectionTime = lastCollectionTime + TimeSpan.FromHours(GetMineCollectionPeriodHours(location));
        DateTime stopTime = GetMineStopTime(location);
        return stopTime < nextCollectionTime ? stopTime : nextCollectionTime;
    }

    /// <summary>
    /// Время раз в сколько надо собирать (отличается для артефактов).
    /// </summary>
    public double GetMineCollectionPeriodHours(Location location)
    {
        LocationGameData gameData = location.GameData;
        var mineType = StaticData.Current.MineData.GetMineType(gameData.MineData.TypeId);
        // Artifact mines use a fixed 24 hours; others use the hours needed to fill the buffer,
        // e.g. a limit of 100 at 10 per hour gives 10.
        return mineType.Kind == MineKindId.Artifact ? 24 : gameData.MineData.CollectedResourceLimit / GetMineResourcePerHour(location);
    }

    /// <summary>
    /// Время запланирования следущей сборки.
    /// </summary>
    public DateTime GetMineNextCollectionTime(Location location)
    {
        LocationGameData gameData = location.GameData;

        // Unlike GetMineNextMaxCollectionTime, this is not capped at the stop time.
        DateTime lastCollectionTime = GetMineLastCollectionTime(location);
        return lastCollectionTime + TimeSpan.FromHours(gameData.MineData.CollectionTimeDelayHours);
    }

    /// <summary>
    /// Последнее время сбора.
    /// </summary>
    public DateTime GetMineLastCollectionTime(Location location)
    {
        LocationGameData gameData = location.GameData;
        // Falls back to occupation start before any collection, so OccupationStartTime must then
        // be set, since .Value on an empty nullable throws InvalidOperationException.
        return gameData.MineData.LastCollectionTime.HasValue ? gameData.MineData.LastCollectionTime.Value : gameData.OccupationStartTime.Value;
    }

    /// <summary>
    /// Текущее время сбора.
    /// </summary>
    public DateTime GetMineCurrentCollectionTime(Location location)
    {
        var now = AppModel.ServerTime.UtcNow;
        var stopTime = GetMineStopTime(location);
        // Capping now at the stop time keeps elapsed-hour figures from growing after the mine
        // stops.
        return stopTime < now ? stopTime : now;
    }

    /// <summary>
    /// Время остановки шахты.
    /// </summary>
    public DateTime GetMineStopTime(Location location)
    {
        LocationGameData gameData = location.GameData;
        return gameData.MineData.TimeFound + TimeSpan.FromDays(gameData.MineData.TimeToLiveDays);
    }

    public DateTime GetMineStopTime(LocationNote location)
    {
        return location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
    }

    /// <summary>
    /// Остаток времени до того момента когда шахта перестанет работать.
    /// </summary>
    public TimeSpan? GetLeftMineStopTime(Location location)
    {
        // Each Left* method subtracts server now from a target time. The result is never null here
        // and turns negative once the target has passed.
        return GetMineStopTime(location) - AppModel.ServerTime.UtcNow;
    }

    /// <summary>
    /// Остаток времени до момента поеднего сбора.
    /// </summary>
    public TimeSpan? GetMineLeftMaxCollectionTime(Location location)
    {
        return GetMineNextMaxCollectionTime(location) - AppModel.ServerTime.UtcNow;
    }

    /// <summary>
    /// Остаток времени до момента следующего сбора.
    /// </summary>
    public TimeSpan? GetMineLeftNextCollectionTime(Location location)
    {
        return GetMineNextCollectionTime(location) - AppModel.ServerTime.UtcNow;
    }

    /// <summary>
    /// Можно ли выполнить последний сбор.
    /// </summary>
    public bool CheckLastMaxCollectionTime(Location location)
    {
        double res = GetMineHoursAfterLastCollection(location);
        // True at 12 or more accrued hours. Since hours stop at the stop time, a mine that stops
        // less than 12 hours after its last collection stays false.
        return res >= 12;
    }
    #endregion

    #region Towers

    #region Variation by distance

    /// <summary>
    /// Получить наказание по кол-ву передаваемого антигена.
    /// </summary>
    /// <param name="antigen">Кол-во антигена.</param>
    /// <param name="distance">Расстояние до башни.</param>
    /// <param name="sourceLevel">Уровень башни 1-4.</param>
    /// <param name="destLevel">Уровень башни 1-4.</param>
    /// <returns>Наказание.</returns>
    public double GetAntigenTransferPenalty(double antigen, double distance, int sourceLevel, int destLevel)
    {
        // The rate applies only when it is below 1, e.g. 100 antigen at 0.8 gives 80; a rate of 1
        // or more leaves the amount unchanged.
        double bonus = GetAntigenTransferPenaltyRate(distance, sourceLevel, destLevel);
        return bonus < 1 ? antigen * bonus : antigen;
    }

    /// <summary>
    /// Получить коэффицент наказания по кол-ву передаваемого антигена.
    /// </summary>
    /// <param name="distance">Расстояние до башни.</param>
    /// <param name="sourceLevel">Уровень башни 1-4.</param>
    /// <param name="destLevel">Уровень башни 1-4.</param>
    /// <returns>Коэфицент наказания.</returns>
    public double GetAntigenTransferPenaltyRate(double distance, int sourceLevel, int destLevel)
    {
        var staticTowerData = StaticData.Current.TowerData;

        // Distance is truncated into whole steps, and a step beyond the penalty table gives rate
        // 1, meaning no reduction.
        var distanceFactor = (int)(distance / staticTowerData.AntigenTransferDistanceStep);
        if (distanceFactor >= staticTowerData.AntigenTransferPenaltyForDistanceSteps.Length)
            return 1;

        double bonus = staticTowerData.AntigenTransferPenaltyForDistanceSteps[distanceFactor];

        // Sending to a higher-level tower adds a per-level amount. For example, step 10 and
        // distance 25 pick index 2; a table value of 0.6, levels 1 to 3 and 0.1 per level then
        // give 0.8.
        double socketBonus = destLevel > sourceLevel
            ? (destLevel - sourceLevel) * staticTowerData.AntigenTransferPenaltyPerTowerLevel
            : 0;

        return bonus + socketBonus;
    }

    #endregion

    #endregion

    #region Dynamic Mine

    public bool CheckDynamicMine(long locationId)
    {
        // False when the id is not in the cache.
        Location location = this[locationId];
        if (location == null || !CheckDynamicMine(location))
            return false;

        return true;
    }

    public bool CheckDynamicMine(Location location)
    {
        // A location counts as a dynamic mine only while not finalized and carrying
        // DynamicMineData; the GetDynamic* methods return 0 or null otherwise.
        if (location.GameData.Finalized)
            return false;

        if (location.GameData.MineData == null || location.GameData.MineData.DynamicMineData == null)
            return false;

        return true;
    }

    public bool CheckDynamicMine(LocationNote location)
    {
        if (location.Finalized)
            return false;

        if (location.MineInfo == null || !location.MineInfo.IsDynamic)
            return false;

        return true;
    }

    public int GetOccupiedMinesDefaultLimit()
    {
        return AppModel.DynamicMines.GetOccupiedMinesLimit();
    }

    public double GetDynamicMineRemainigResources(Location location)
    {
        if (!CheckDynamicMine(location))
            return 0;

        return location.GameData.MineData.DynamicMineData.Resources;
    }

    public double GetDynamicMineRemainigResources(LocationNote location)
    {
        if (!CheckDynamicMine(location))
            return 0;

        // Resources is nullable on the note. LocationNote.Update sets it only when the location
        // had DynamicMineData, and .Value throws when it is empty.
        return location.MineInfo.Resources.Value;
    }

    public double GetDynamicMineSpped(Location location)
    {
        if (!CheckDynamicMine(location))
            return 0;

        return location.GameData.MineData.DynamicMineData.MiningSpeed;
    }

    public double GetDynamicMineCollectedResources(Location location)
    {
        if (!CheckDynamicMine(location))
            return 0;

        LocationMineData mineData = location.GameData.MineData;
        // Without an occupying unit in the sector, nothing is mined.
        Unit unit = GetOccupiedDynamicMineUnit(location);
        if (unit == null)
            return 0;

        Troops.Troops troops = unit.TroopsPayload.Troops;
        double mineMiningSpeed = GetDynamicMineSpped(location);
        // Zero speed is treated as a logic error, not as no mining.
        if (mineMiningSpeed == 0)
            throw new ClientLogicException("Mining speed is 0");

        double totalResources = mineData.DynamicMineData.Resources;

        Dictionary<int, double> capacityBonusByTroopsTypeId = location.GameData.MineData.DynamicMineData.CapacityBonusByTroopsTypeId;
        ResourceTypeId collectedResourceType = mineData.ResourceTypeId.Value;
        Resources coefficients = AppModel.DynamicMines.GetDynamicMinesResourcesCoeffs();
        // Troops can't carry more than remains, so capacity is capped by remaining resources.
        double troopsCapacity = Math.Min(troops.GetTroopsCapacity(capacityBonusByTroopsTypeId, collectedResourceType, coefficients), totalResources);

        DateTime normalizationTime = GameData.NormalizationTime;  
        double miningDelayHours = AppModel.DynamicMines.GetMiningDelayHours(); 
        // Mining runs from occupation start plus the delay up to the user's normalization time,
        // not the server clock. At or before the delay, the result is 0.
        if (normalizationTime - location.GameData.OccupationStartTime.Value <= TimeSpan.FromHours(miningDelayHours))
            return 0;

        double miningHours = (normalizationTime - location.GameData.OccupationStartTime.Value - TimeSpan.FromHours(miningDelayHours)).TotalHours;

        // For example, occupation at 10:00, normalization at 15:00 and a 1-hour delay give 4
        // hours; at 30 per hour that is 120, which is capped by a capacity of 100 and floored to
        // 100.
        return Math.Floor(Math.Min(troopsCapacity, miningHours * mineMiningSpeed));
    }

    public double GetFreeMineInactivityTimeoutHours()
    {
        return AppModel.DynamicMines.GetFreeMineInactivityTimeoutHours();
    }

    public Unit GetOccupiedDynamicMineUnit(Location location)
    {
        if (!CheckDynamicMine(location))
            return null;

        // A dynamic mine's OccupantUserId must be set, because .Value throws
        // InvalidOperationException when it is null.
        long occupantUserId = location.GameData.OccupantUserId.Value;

        // The first in-sector unit owned by the occupant is taken as the miner; returns null when
        // there is none.
        return location.GameData.WorldData.Units.FirstOrDefault(u => u.StateInTargetSector != null && u.OwnerUserId == occupantUserId);
    }

    public DateTime? GetDynamicMineCollectionStopTime(Location location, out Resources collectedResources, out bool exhausted)
    {
        // Predicts when the occupant's troops will be full or the mine drained. Both out values
        // are reset and null is returned when there is no dynamic mine or miner.
        if (!CheckDynamicMine(location))
        {
            collectedResources = null;
            exhausted = false;
            return null;
        }

        LocationMineData mineData = location.GameData.MineData;
        Unit unit = GetOccupiedDynamicMineUnit(location);
        // Unit is null-checked here, as in GetDynamicMineCollectedResources.
        if (unit == null)
        {
            collectedResources = null;
            exhausted = false;
            return null;
        }
        Troops.Troops troops = unit.TroopsPayload.Troops;
        double totalResources = mineData.DynamicMineData.Resources;
        double mineMiningSpeed = location.GameData.MineData.DynamicMineData.MiningSpeed;
        if (mineMiningSpeed == 0)
            throw new ClientLogicException("Mining speed is zero");

        Dictionary<int, double> capacityBonusByTroopsTypeId = location.GameData.MineData.DynamicMineData.CapacityBonusByTroopsTypeId;
        ResourceTypeId collectedResourceType = mineData.ResourceTypeId.Value;
        Resources coefficients = AppModel.DynamicMines.GetDynamicMinesResourcesCoeffs();
        // This is the floored lesser of troop capacity and remaining resources, and it is also the
        // amount reported in collectedResources.
        double troopsCapacity = Math.Floor(Math.Min(troops.GetTroopsCapacity(capacityBonusByTroopsTypeId, collectedResourceType, coefficients), totalResources));
        collectedResources = Resources.FromType(collectedResourceType, troopsCapacity);

        exhausted = (totalResources == troopsCapacity); // capacity >= remaining resources

        // There is nothing to mine, so the stop time is the occupation start itself.
        if (troopsCapacity == 0)
            return location.GameData.OccupationStartTime;

        // Adds the filling time to the start delay: capacity 120 at 30 per hour with a 1-hour
        // delay stops 5 hours after occupation start.
        double miningHours = troopsCapacity / mineMiningSpeed;
        double miningDelayHours = AppModel.DynamicMines.GetMiningDelayHours();

        return location.GameData.OccupationStartTime.Value.AddHours(miningHours + miningDelayHours);
    }

    #endregion
}
}
