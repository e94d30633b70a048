/*
 * Serialised tournament state: leagues, points, multipliers, dates and rating positions for the
 * user and the alliance.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    public class QuestCompletionTournament
    {
        [JsonAttribute("l")]
        public int UserLeague;

        [JsonAttribute("al")]
        public int AllianceLeague;

        [JsonAttribute("amc")]
        public long AllianceMembersCount;

        [JsonAttribute("gp")]
        public List<TournamentStatisticsItem> GatheredUserPoints;

        [JsonAttribute("au")]
        public double AllianceUserPoints;

        [JsonAttribute("ga")]
        public long AllianceOverallPoints;

        [JsonAttribute("go")]
        public long OverallPoints;

        [JsonAttribute("gm")]
        public double GlobalMultiplier;

        [JsonAttribute("am")]
        public double AllianceMultiplier;

        [JsonAttribute("sd")]
        public DateTime TournamentStartDate;

        [JsonAttribute("ed")]
        public DateTime TournamentEndDate;

        /// <summary>
        /// Both rating positions start at -1 rather than 0 until they are assigned.
        /// </summary>
        [JsonAttribute("rp")]
        public int UserRatingPosition = -1;

        [JsonAttribute("arp")]
        public int AllianceRatingPosition = -1;
    }
}
