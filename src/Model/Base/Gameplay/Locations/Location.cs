/*
 * JSON model of a map location: an id plus game data. The game data holds finalization state,
 * revision, normalization time, map position, name, occupant user and alliance, occupation start,
 * and optional mine, tower, world, stats and effect sections.
 */
using Json;
using System;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Locations.Mines;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Locations.World;
using Assets.Model.Base.Gameplay.Effects;

namespace Assets.Model.Base.Gameplay.Locations
{
    public class Location : IUpdatable<Location>
    {
        public Location ()
        {
        }

        [JsonAttribute ("i")]
        public long Id { get; set; }

        [JsonAttribute ("g")]
        public LocationGameData GameData { get; set; }

        /// <summary>
        /// A tower when it carries tower data, a mine otherwise.
        /// </summary>
        public LocationType LocationType
        {
            // Throws if GameData is null. Any location without tower data counts as a mine, even
            // one that also lacks mine data.
            get { return GameData.TowerData != null ? LocationType.Tower : LocationType.Mine; }
        }

        #region IUpdatable implementation

        /// <summary>
        /// Replaces the whole GameData reference with the other's and keeps this Id.
        /// </summary>
        public void Update (UserEditContext user, Location other)
        {
            GameData = other.GameData;
        }

        /// <summary>
        /// Always returns 0, so every location hashes alike and a hash comparison cannot tell two
        /// locations apart.
        /// </summary>
        public int CalcHash ()
        {
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Holds the server state of one location. Which optional section is set decides the location's
    /// type through LocationType.
    /// </summary>
    public class LocationGameData
    {
        [JsonAttribute ("f")]
        public bool Finalized;

        [JsonAttribute ("g")]
        public DateTime? TimeFinalized;

		[JsonAttribute ("r")]
		public long Revision;

		[JsonAttribute ("t")]
		public DateTime NormalizationTime;

        [JsonAttribute ("m")]
        public MapPos MapPos;

        [JsonAttribute ("n")]
        public string Name;

        [JsonAttribute ("o")]
        public long? OccupantUserId;

        [JsonAttribute ("c")]
        public long? OccupantAllianceId;

        [JsonAttribute ("d")]
        public DateTime? OccupationStartTime;

        [JsonAttribute ("md")]
        public LocationMineData MineData;

        [JsonAttribute ("td")]
        public LocationTowerData TowerData;

        [JsonAttribute ("wd")]
        public LocationWorldData WorldData;

		[JsonAttribute ("sd")]
		public LocationStatsData StatsData;

        [JsonAttribute ("ed")]
        public EffectData EffectData;
	}
}
