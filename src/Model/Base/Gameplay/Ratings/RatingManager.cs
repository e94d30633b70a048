/*
 * Central cache for rating data shared by the rating commands: tops per period and type, per-user
 * ratings per period, prize lists per rating type and tournament prizes per prototype. Access to
 * these dictionaries goes through one lock, and incoming tops are merged into what is held instead
 * of replacing it. It also keeps the week rating times and the current user's global mission and
 * PvP standing, each stamped with the server time of its update. The numeric rating IDs for PvP,
 * global mission and alliance tournament leagues are built here from prototype and league numbers.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Ratings.Tournaments;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class RatingManager
    {
        private const int LeaguesCount = 6;
        /// <summary>
        /// Offset added to every alliance league rating ID that GetAllianceLeagueRatingId builds.
        /// </summary>
        private const long MinAllianceLeagueRatingId = 2000000000L;

        /// <summary>
        /// Guards the four dictionaries and the two week times.
        /// </summary>
        private readonly object _syncObject = new object();
        /// <summary>
        /// Maps a period (as int) to a rating type (as long), and the type to its top.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, RatingTop>> _tops;
        /// <summary>
        /// Maps a period (as int) to a user ID, and the ID to that user's ratings.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, UserRatings>> _userRatings;
        private readonly Dictionary<long, List<UserPrize>> _prizes;
        private readonly Dictionary<long, TournamentPrize> _tournamentPrizes;
        /// <summary>
        /// Age limit used by the user rating commands: cached data older than this makes their
        /// OnStarting return false.
        /// </summary>
        public readonly TimeSpan UserRatingUpdateTimeout = TimeSpan.FromMinutes(10);
    
        
        public DateTime? ThisWeekRatingTime { get; private set; }
        public DateTime? LastWeekRatingTime { get; private set; }

        public DateTime? LastGlobalMissionUpdate { get; private set;}
        public int GlobalMissionRatingPosition { get; private set; }
        public long GlobalMissionRatingPoints { get; private set; }
        
        public DateTime? LastPvpUpdate { get; private set; }
        public int PvpRatingPosition { get; private set; }
        public long PvpRatingPoints { get; private set; }

        /// <summary>
        /// Picks the alliance rating from feature flags. Towers with influence give
        /// AllianceInfluence, and towers alone give AllianceTerritory. Without towers the result is
        /// AllianceLevel, whatever the influence flag says.
        /// </summary>
        public RatingType AllianceRatingType
        {
            get
            {
                if (AppModel.Settings.Features.TowersEnabled)
                {
                    if (AppModel.Settings.Features.Alliance.InfluenceEnabled)
                        return RatingType.AllianceInfluence;
                    return RatingType.AllianceTerritory;
                }
                return RatingType.AllianceLevel;
            }
        }

        public RatingManager()
        {
            _tops = new Dictionary<int, Dictionary<long, RatingTop>>();
            _userRatings = new Dictionary<int, Dictionary<long, UserRatings>>();
            _prizes = new Dictionary<long, List<UserPrize>>();
            _tournamentPrizes = new Dictionary<long, TournamentPrize>();
        }

        /// <summary>
        /// Returns null when either the period or the user has no entry.
        /// </summary>
        public UserRatings this[long userId, RatingPeriod period]
        {
            get
            {
                UserRatings value = null;

                lock (_syncObject)
                {
                    Dictionary<long, UserRatings> periodRatings;
                    _userRatings.TryGetValue((int)period, out periodRatings);

                    if (periodRatings != null)
                    {
                        periodRatings.TryGetValue(userId, out value);
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Returns null when nothing has been stored for the period, or for the type within it.
        /// </summary>
        public RatingTop this[RatingPeriod preiod, RatingType type]
        {
            get
            {
                RatingTop value = null;

                lock (_syncObject)
                {
                    Dictionary<long, RatingTop> topsPreiod;
                    _tops.TryGetValue((int)preiod, out topsPreiod);

                    if (topsPreiod != null)
                    {
                        topsPreiod.TryGetValue((long)type, out value);
                    }
                }

                return value;
            }
        }

        public List<UserPrize> GetPrizes(RatingType ratingType)
        {
            lock (_syncObject)
            {
                List<UserPrize> prizes;
                _prizes.TryGetValue((int) ratingType, out prizes);
                return prizes;
            }
        }

        /// <summary>
        /// Position is a zero-based index: with three prizes, positions 0 to 2 return one, while 3
        /// or -1 return null, as does a type with no cached list.
        /// </summary>
        public UserPrize GetPrize(RatingType ratingType, int position)
        {
            var prizes = GetPrizes(ratingType);
            if (prizes != null && position >= 0 && position < prizes.Count)
            {
                return prizes[position];
            }

            return null;
        }

        public TournamentPrize GetTournamentPrizes(int prototypeId)
        {
            lock (_syncObject)
            {
                TournamentPrize prizes;
                _tournamentPrizes.TryGetValue(prototypeId, out prizes);
                return prizes;
            }
        }

        /// <summary>
        /// leagueId counts from 1, so league 1 reads index 0 and league 0 gives null. The nested
        /// lock in GetTournamentPrizes does not block, because C# monitor locks are reentrant.
        /// </summary>
        public BonusScale GetTournamentUserPrize(int prototypeId, int leagueId)
        {
            lock (_syncObject)
            {
                var prize = GetTournamentPrizes(prototypeId);

                if (prize != null && prize.UserRatingToBonuses != null)
                {
                    var index = leagueId - 1;
                    if (index >= 0 && index < prize.UserRatingToBonuses.Count)
                    {
                        return prize.UserRatingToBonuses[index];
                    }
                }
            }

            return null;
        }

        public BonusScale GetTournamentAlliancePrize(int prototypeId, int leagueId)
        {
            lock (_syncObject)
            {
                var prize = GetTournamentPrizes(prototypeId);

                if (prize != null && prize.AllianceRatingToBonuses != null)
                {
                    var index = leagueId - 1;
                    if (index >= 0 && index < prize.AllianceRatingToBonuses.Count)
                    {
                        return prize.AllianceRatingToBonuses[index];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The server-time stamp is what GetUserGlobalMissionRatingCmd compares with
        /// UserRatingUpdateTimeout.
        /// </summary>
        public void UpdateGlobalMission(int position, long points)
        {
            GlobalMissionRatingPosition = position;
            GlobalMissionRatingPoints = points;
            LastGlobalMissionUpdate = AppModel.ServerTime.UtcNow;
        }

        public void UpdatePvp(int position, long points)
        {
            PvpRatingPosition = position;
            PvpRatingPoints = points;
            LastPvpUpdate = AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// Replaces any list held for the type; callers pass the numeric value of the rating type.
        /// </summary>
        public void UpdatePrizes(long type, List<UserPrize> prizes)
        {
            lock (_syncObject)
            {
                _prizes[type] = prizes;
            }
        }

        public void UpdateTournamentPrizes(int prototypeId, TournamentPrize prize)
        {
            lock (_syncObject)
            {
                _tournamentPrizes[prototypeId] = prize;
            }
        }

        /// <summary>
        /// Applies a whole rating reply in order: week times first, then tops merged under the
        /// period, then user and alliance notes.
        /// </summary>
        public void Update(RatingPeriod period, RatingOutput commandOutput)
        {
            UpdateTime(commandOutput.LastWeekRatingTime, commandOutput.ThisWeekRatingTime);
            Update(period, commandOutput.Tops);
            AppModel.UserNotes.Update(commandOutput.UserNotes);
            AppModel.UserNotes.Update(commandOutput.AllianceOwners);
            AppModel.AllianceNotes.Update(commandOutput.UserAlliances);
            AppModel.AllianceNotes.Update(commandOutput.AllianceNotes);
        }

        /// <summary>
        /// Both times are overwritten together, so a null in the reply clears the stored value.
        /// </summary>
        public void UpdateTime(DateTime? lastWeek, DateTime? thisWeek)
        {
            lock (_syncObject)
            {
                LastWeekRatingTime = lastWeek;
                ThisWeekRatingTime = thisWeek;
            }
        }

        /// <summary>
        /// Three cases: an unknown period gets a new inner dictionary holding this top, and a known
        /// period without this type stores the top as given. When a top already exists, the new
        /// items are merged into it, so a partial page never drops entries already held.
        /// </summary>
        public void Update(RatingPeriod period, RatingType type, RatingTop addedTop)
        {
            lock (_syncObject)
            {
                Dictionary<long, RatingTop> currentTop;
                RatingTop existingTop;

                if (!_tops.TryGetValue((int)period, out currentTop))
                {
                    _tops.Add((int)period, new Dictionary<long, RatingTop>() { { (long)type, addedTop } });
                }
                else if (currentTop.TryGetValue((long)type, out existingTop))
                {
                    Merge(existingTop, addedTop);
                }
                else
                {
                    currentTop.Add((long)type, addedTop);
                }
            }
        }

        /// <summary>
        /// Rebuilds the user's entry for period values 0, 1 and 2 from the same reply, replacing
        /// any earlier entry rather than merging. The period dictionaries are created on first use.
        /// </summary>
        public void Update(long userId, UserRatingsOutput commandResult)
        {
            lock (_syncObject)
            {
                for (int i = 0; i < 3; i++)
                {
                    var period = (RatingPeriod)i;
                    var userRatings = UserRatings.FromOutput(period, commandResult);

                    Dictionary<long, UserRatings> periodRatings;

                    if (_userRatings.TryGetValue(i, out periodRatings))
                    {
                        periodRatings[userId] = userRatings;
                    }
                    else
                    {
                        _userRatings.Add(i, new Dictionary<long, UserRatings>() { { userId, userRatings } });
                    }
                }
            }
        }

        /// <summary>
        /// A null map is ignored; each key is cast to a rating type and merged through the
        /// single-top Update.
        /// </summary>
        public void Update(RatingPeriod period, Dictionary<long, RatingTop> tops)
        {
            if (tops == null) return;

            foreach (var top in tops)
            {
                Update(period, (RatingType)top.Key, top.Value);
            }
        }

        /// <summary>
        /// Only Items changes: StartPosition, ItemPositions and each item's Time stay as they were.
        /// When Items was null, both lists start empty.
        /// </summary>
        private void Merge(RatingTop @this, RatingTop other)
        {
            if (other.Items == null) return;

            if (@this.Items == null)
            {
                @this.Items = new List<RatingItem>();
                @this.ItemPositions = new List<int>();
            }

            foreach (var otherItem in other.Items)
            {
                // Linear search by EntityId. Example: held items are entities 5 and 9, and the
                // incoming items are entity 9 with 40 points and entity 11. Entity 9's points
                // become 40, and entity 11 is appended at the end.
                RatingItem existingItem = @this.Items.Find(delegate(RatingItem item) { return item.EntityId == otherItem.EntityId; });
                
                if (existingItem == null)
                {
                    @this.Items.Add(otherItem);
                }
                else
                {
                    existingItem.ObjId = otherItem.ObjId;
                    existingItem.Points = otherItem.Points;
                }

            }
        }

        /// <summary>
        /// Empties the four dictionaries; the week times and the global mission and PvP values keep
        /// their last values.
        /// </summary>
        public void Clear()
        {
            lock (_syncObject)
            {
                _tops.Clear();
                _userRatings.Clear();
                _prizes.Clear();
                _tournamentPrizes.Clear();
            }
        }

        /// <summary>
        /// The ID is prototypeId times 100 plus the league: prototype 12, league 3 gives 1203.
        /// </summary>
        public RatingType GetPvpRatingId(int prototypeId, int leagueId)
        {
            var ratingId = prototypeId * 100 + leagueId;

            return (RatingType)ratingId;
        }

        public RatingType[] GetPvpRatingIds(int prototypeId)
        {
            var ratingTypes = new RatingType[LeaguesCount];
            // Leagues 0 to 5 are passed as they are, so prototype 12 yields 1200 through 1205.
            for (int i = 0; i < LeaguesCount; i++)
            {
                ratingTypes[i] = GetPvpRatingId(prototypeId, i);
            }

            return ratingTypes;
        }

        /// <summary>
        /// The ID is prototypeId times 1,000,000 plus the alliance ID, computed in long arithmetic:
        /// prototype 4, alliance 321 gives 4,000,321.
        /// </summary>
        public long GetAllianceUsersRatingId(int prototypeId, long allianceId)
        {
            var ratingId = prototypeId * 1000000L + allianceId;
            return ratingId;
        }

        public long GetAllianceLeagueRatingId(int prototypeId, long leagueId)
        {
            // prototypeId * 100 is computed as an int before the long offset is added: prototype
            // 7, league 3 gives 2,000,000,703.
            var ratingId = MinAllianceLeagueRatingId + prototypeId * 100 + leagueId;
            return ratingId;
        }

        public RatingType[] GetTournamentsAllianceRatingIds(int prototypeId)
        {
            var ratingTypes = new RatingType[LeaguesCount];
            for (int i = 0; i < LeaguesCount; i++)
            {
                // Leagues 1 to 6 are used, so prototype 7 yields 2,000,000,701 through
                // 2,000,000,706.
                ratingTypes[i] = (RatingType)GetAllianceLeagueRatingId(prototypeId, i + 1);
            }

            return ratingTypes;
        }

        public RatingType GetGlobalMissionRatingId(int prototypeId, int leagueId)
        {
            var ratingId = prototypeId * 100 + leagueId;
            return (RatingType) ratingId;
        }

        public RatingType[] GetGlobalMissionRatingIds(int prototypeId)
        {
            var ratingTypes = new RatingType[LeaguesCount];
            for (int i = 0; i < LeaguesCount; i++)
            {
                // Leagues 1 to 6 are used here, so prototype 12 yields 1201 through 1206.
                ratingTypes[i] = GetGlobalMissionRatingId(prototypeId, i + 1);
            }

            return ratingTypes;
        }
    }
}
