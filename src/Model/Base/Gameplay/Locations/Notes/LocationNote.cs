/*
 * Compact, serializable summary of a location kept in the notes store, holding identity, map
 * position, occupant and reduced mine, tower and effect info. Update rebuilds this summary from a
 * full Location, so notes follow locations that were loaded in detail.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Misc;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Notes
{
public class LocationNote : INote<long>
{
    [Json("i")]
    public long Id { get; set; }
    [Json("g")]
    public int SegmentId { get; set; }
    [Json("h")]
    public long Hash { get; set; }
    [Json("v")]
    public long Revision;
    [Json("m")]
    public MapPos MapPos;
    [Json("a")]
    public string Name;
    [Json("o")]
    public long? OccupantUserId;
    [Json("c")]
    public long? OccupantAllianceId;
    [Json("d")]
    public System.DateTime? OccupationStartTime;
    [Json("f")]
    public bool Finalized;
    [Json("n")]
    public LocationNoteMineData MineInfo;
    [Json("t")]
    public LocationNoteTowerData TowerInfo;
    [Json("el")]
    public List<LightEffectItem> EffectItems;
    
    public bool IsMine{get { return MineInfo != null; }}
    public bool IsTower{get { return TowerInfo != null; }}
    /// <summary>
    /// True only when mine info exists and reports itself dynamic, so a null MineInfo doesn't throw
    /// here.
    /// </summary>
    public bool IsDynamicMine{get { return IsMine && MineInfo.IsDynamic; }}

    public void Update(Location location)
    {
        Id = location.Id;
        Revision = location.GameData.Revision;
        MapPos = location.GameData.MapPos;
        Name = location.GameData.Name;
        var gameData = location.GameData;

        var mineData = location.GameData.MineData;
        if (mineData != null)
        {
            // A fresh MineInfo is built on each update. The dynamic fields are added only when
            // DynamicMineData exists, so FreeFrom and Resources stay at their defaults for timed
            // mines.
            MineInfo = new LocationNoteMineData
            {
                TypeId = mineData.TypeId,
                ResourceTotal = mineData.ResourceTotal,
                MaxArtifactIssueCost = mineData.MaxArtifactIssueCost,
                TimeFound = mineData.TimeFound,
                TimeToLiveDays = mineData.TimeToLiveDays,
                CollectedResourceLimit = mineData.CollectedResourceLimit,
                CollectionTimeDelayHours = mineData.CollectionTimeDelayHours,
                AttackersMinimalLevel = mineData.AttackersMinimalLevel,
                AttackersMaximalLevel = mineData.AttackersMaximalLevel
            };

            var note = location.GameData.MineData.DynamicMineData;
            if (note != null)
            {
                MineInfo.FreeFrom = note.FreeFrom;
                MineInfo.Resources = note.Resources;
            }
        }

        var towerData = location.GameData.TowerData;
        if (towerData != null)
        {
            // Only the level and consumption start are kept from the tower data.
            TowerInfo = new LocationNoteTowerData
            {
                Level = towerData.Level,
                ConsumptionStartTime = towerData.ConsumptionStartTime,
            };
        }

        var effectData = gameData.EffectData;
        if (effectData != null && effectData.EffectItems != null)
        {
            // Effects are reduced to active ones: items without an active state or in another
            // state order are dropped, and Power and Until come from the active state.
            EffectItems = new List<LightEffectItem>();
            foreach (var effectItem in effectData.EffectItems)
            {
                if (effectItem.ActiveState != null && effectItem.ActiveState.StateOrderId == StateEffectOrderId.Active)
                {
                    EffectItems.Add(new LightEffectItem()
                    {
                        OwnerUserId = effectItem.OwnerUserId,
                        TypeId = effectItem.TypeId,
                        Power = effectItem.ActiveState.Power,
                        Until = effectItem.ActiveState.Until
                    });
                }
            }
        }

        // Occupancy is copied as is, including null values.
        OccupantUserId = location.GameData.OccupantUserId;
        OccupantAllianceId = location.GameData.OccupantAllianceId;
        OccupationStartTime = location.GameData.OccupationStartTime;
    }
}
}
