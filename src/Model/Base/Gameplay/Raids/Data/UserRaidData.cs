/*
 * Holds one user's raid state: locations, daily refresh counters, progress records and story
 * progress. Update copies the scalar fields straight from a server copy. It merges the location
 * list item by item so that existing RaidLocation objects survive and raise their own change
 * events, and it passes story data to its own Update. CalcHash summarizes the state.
 */
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class UserRaidData : IUpdatable<UserRaidData>
    {
        /// <summary>
        /// Not changed on the client here; it is only copied from the server copy.
        /// </summary>
        [Json.Json("i")]
        public long NextLocationId;
        [Json.Json("l")]
        public List<RaidLocation> Locations;

        /// <summary>
        /// RaidWrapper compares this date with the normalization date to decide whether
        /// TodayAddedLocations still applies.
        /// </summary>
        [Json.Json("d")]
        public DateTime LastRefreshTime;
        [Json.Json("a")]
        public int TodayAddedLocations;

        /// <summary>
        /// Counts locations added under novice protection. RaidWrapper allows these freely while
        /// the count is below five times MaxNewLocationsPerRefresh.
        /// </summary>
        [Json.Json("f")]
        public int StartAddedLocations;

        [Json.Json("m")]
        public int MaxWonLevel;

        [Json.Json("t")]
        public long RBonus;

        [Json.Json("w")]
        public RaidLocationTypeId LastWonLocationTypeId;

        [Json.Json("r")]
        public bool SkipLocationReports;

        [Json.Json("s")]
        public UserRaidStoryData StoryData;

        [Json.Json("c")]
        public int TodayRefreshesCount;

        [Json.Json("b")]
        public int TodayBonusRefreshesCount;

        public void Update(UserEditContext user, UserRaidData other)
        {
            NextLocationId = other.NextLocationId;
            LastRefreshTime = other.LastRefreshTime;
            TodayAddedLocations = other.TodayAddedLocations;
            MaxWonLevel = other.MaxWonLevel;
            RBonus = other.RBonus;
            LastWonLocationTypeId = other.LastWonLocationTypeId;
            SkipLocationReports = other.SkipLocationReports;
            StartAddedLocations = other.StartAddedLocations;
            TodayRefreshesCount = other.TodayRefreshesCount;
            TodayBonusRefreshesCount = other.TodayBonusRefreshesCount;

            // Items are paired by Id. Both callbacks enqueue the same LocationsChanged event, so
            // either kind of list change the merge reports looks the same to listeners.
            UpdatableUtils.UpdateAll(
                user,
                ref Locations,
                other.Locations,
                (t, o) => t.Id == o.Id,
                (u, l) => u.Raids.LocationsChanged.Enqueue(),
                (u, l) => u.Raids.LocationsChanged.Enqueue());
            UpdatableUtils.Update(user, ref StoryData, other.StoryData);
        }

        /// <summary>
        /// TodayRefreshesCount and TodayBonusRefreshesCount are not folded in, so a change to only
        /// those leaves the hash equal.
        /// </summary>
        public int CalcHash()
        {
            int hash = MaxWonLevel;
            // Only the multiplication sits inside unchecked. That is enough, because XOR cannot
            // overflow.
            hash = unchecked(hash*397) ^ TodayAddedLocations;
            hash = unchecked(hash * 397) ^ RBonus.GetHashCode();
            hash = unchecked(hash * 397) ^ LastRefreshTime.GetHashCode();
            hash = unchecked(hash * 397) ^ NextLocationId.GetHashCode();
            hash = unchecked(hash * 397) ^ SkipLocationReports.GetHashCode();
            hash = unchecked(hash * 397) ^ (int)LastWonLocationTypeId;
            hash = unchecked(hash * 397) ^ StartAddedLocations;
            hash = unchecked(hash * 397) ^ (Locations == null ? 0 : UpdatableUtils.CalcHash(Locations));
            hash = unchecked(hash * 397) ^ (StoryData == null ? 0 : StoryData.CalcHash());
            return hash;
        }
    }
}
