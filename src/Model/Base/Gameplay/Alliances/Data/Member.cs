using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Users;
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	/// <summary>
	/// UserTroopsStats and UserTroopsStatsLastWeek hold the current and the previous weekly
	/// snapshot.
	/// </summary>
	public class AllianceMember
	{
		[Json("u")]
		public long UserId;

		[Json("r")]
		public AllianceMemberRankId RankId;

		[Json("c")]
		public bool CanUseAntigen;

		[Json("d")]
		public bool CanMakeDiplomaticDecision;

		[Json("s")]
		public AllianceMemberState State;

		[Json("l")]
		public DateTime? LastVisitDate;

		[Json("w")]
		public DateTime? StatsTime;

		[Json("j")]
		public DateTime? JoinDate;

		[Json("m")]
		public MapPos MapPos;

		[Json("z")]
		public AllianceUserTroopsStats UserTroopsStats;

		[Json("y")]
		public AllianceUserTroopsStats UserTroopsStatsLastWeek;

		/// <summary>
		/// The member's user and where it plays, for a note of a member the client has none of;
		/// the server's member record carries neither.
		/// </summary>
		public User GameDataSummary;

		public AllianceMemberGeoLocation GeoLocation;
	}

	public class AllianceMemberGeoLocation
	{
		public int ClusterCount;
	}

	/// <summary>
	/// A member state with the time it was set and an optional comment.
	/// </summary>
	public class AllianceMemberState
	{
		[Json("d")]
		public DateTime Date;

		[Json("s")]
		public AllianceMemberStateId StateId;

		[Json("c")]
		public string StateComment;
	}
}
