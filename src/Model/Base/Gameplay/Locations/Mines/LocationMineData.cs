/*
 * Wire form of a location's mine state, mapped to short JSON keys. The found time, lifetime, total
 * and limit drive the timed-mine formulas, and a non-null DynamicMineData moves a location onto
 * the dynamic-mine path.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Mines
{
public class LocationMineData
{
    [Json("t")]
    public int TypeId;

    [Json("r")]
    public double ResourceTotal;

    [Json("h")]
    public ResourceTypeId? ResourceTypeId;

    [Json("f")]
    public DateTime TimeFound;

    [Json("l")]
    public double TimeToLiveDays;

    [Json("b")]
    public double CollectedResourceLimit;

    [Json("d")]
    public double CollectionTimeDelayHours;

    /// <summary>
    /// Null until the first collection; readers then fall back to the occupation start.
    /// </summary>
    [Json("s")]
    public DateTime? LastCollectionTime;

    [Json("m")]
    public long? MaxArtifactIssueCost;

    [Json("n")]
    public int? AttackersMinimalLevel;

    [Json("x")]
    public int? AttackersMaximalLevel;

    [Json("e")]
    public DynamicMineData DynamicMineData;
}

public class DynamicMineData
{
    [Json("t")]
    public int MineTypeInfoId;

    [Json("f")]
    public DateTime? FreeFrom;

    [Json("r")]
    public double Resources;

    [Json("s")]
    public double MiningSpeed;

    /// <summary>
    /// Keyed by troops type id and passed into the troop capacity calculation.
    /// </summary>
    [Json("c")]
    public Dictionary<int, double> CapacityBonusByTroopsTypeId;
}
}
