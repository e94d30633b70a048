/*
 * JSON model of one battle, serialized with short keys. It holds the participants and their
 * alliances, the attacker's order and the outcome. It also holds initial troops and losses for
 * several sides, experience, a set of rating and PvP point fields, and optional robbery,
 * intelligence and raid results, supporters and per-tournament statistics.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Units;
using Json;


namespace Assets.Model.Base.Gameplay.Troops
{
    public class BattleResult
    {
        [Json.Json("t")]
        public DateTime Time;
        [Json.Json("s")]
        public long SectorUserId;
        [Json.Json("h")]
        public MapObjectTypeId SectorTypeId;
        [Json.Json("a")]
        public long AttackerUserId;
        [Json.Json("d")]
        public long DefenderUserId;
        [Json.Json("m")]
        public long? AttackerAllianceId;
        [Json.Json("q")]
        public AllianceMemberRankId? AttackerUserAllianceRankId;
        [Json.Json("z")]
        public long? DefenderAllianceId;
        [Json.Json("o")]
        public TroopsOrderId AttackerTroopsOrder;
        [Json.Json("w")]
        public bool AttackerWon;
        [Json.Json("r")]
        public long RefUserId; // Id of the user, who sent us to do the Raid
        /// <summary>
        /// Initial troops and losses come in pairs, here and for the friendly and opponent sides
        /// below.
        /// </summary>
        [Json.Json("i")]
        public Troops TroopsInitial;
        [Json.Json("l")]
        public Troops TroopsLosses;
        [Json.Json("e")]
        public long Experience;
        [Json.Json("u")]
        public long NewExperience;
        /// <summary>
        /// General rating points, with separate fields for each rating kind following.
        /// </summary>
        [Json.Json("v")]
        public long RatingPoints;
        [Json.Json("ra")]
        public long RatingPointsAttacker;
        [Json.Json("rd")]
        public long RatingPointsDefender;
        [Json.Json("rr")]
        public long RatingPointsRobber;
        [Json.Json("ro")]
        public long RatingPointsOccupant;
        [Json.Json("rl")]
        public long RatingPointsRaids;
        [Json.Json("rw")]
        public long RatingPointsAllianceWars;
        [Json.Json("rc")]
        public long RatingPointsAllianceChallenges;
        [Json.Json("pv")]
        public long PvPPoints;
        [Json.Json("pr")]
        public long Percentage; // Force percentage. >0 - calm, 0 - epic, <0 - terrible
        [Json.Json("f")]
        public Troops FriendlyTroopsInitial;
        [Json.Json("y")]
        public Troops FriendlyTroopsLosses;
        [Json.Json("n")]
        public Troops OpponentTroopsInitial;
        [Json.Json("p")]
        public Troops OpponentTroopsLosses;
        [Json.Json("b")]
        public RobberyResult RobberyResult;
        [Json.Json("g")]
        public IntelligenceResult IntelligenceResult;
        [Json.Json("c")]
        public RaidResult RaidResult; // Attacker is the CampaignOwner, Defender is the Sector Owner
        /// <summary>
        /// Nullable, so it can be absent.
        /// </summary>
        [Json.Json("x")]
        public double? AntigenGained;

        [Json.Json("j")]
        public List<BattleSupporter> Supporters; // of the losing party

        [Json.Json("ts")]
        public List<TournamentStatistics> StatisticsByTournament;
    }
}
