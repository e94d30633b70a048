/*
 * Alliance chat rooms keyed by an int. Each room has a name, the ranks allowed in it stored as
 * ints, and its banned members keyed by a long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceChatData
	{
		[Json("r")]
		public Dictionary<int, AllianceChatRoomData> Rooms;
	
	}
	
	public class AllianceChatRoomData
	{
		[Json("n")]
		public string Name;

		[Json("k")]
		public List<int> AllowedRanks;

		[Json("b")]
		public Dictionary<long, AllianceChatBannedMember> BannedMembers;
		
		public AllianceChatRoomData(string name, IEnumerable<AllianceMemberRankId> ranks)
		{
			Name = name;
			// A null rank set yields an empty list; Cast<int> unboxes each enum rank to its int
			// value.
			AllowedRanks = ranks == null ? new List<int>() : new List<int>(ranks.Cast<int>());
		}
	}
	
	public class AllianceChatBannedMember
	{
		[Json("i")]
		public long UserId;
		
		[Json("k")]
		public DateTime BannedUntil;
		
		/// <summary>
		/// BannedUntil keeps its default DateTime until it is set elsewhere.
		/// </summary>
		public AllianceChatBannedMember(long userId)
		{
			UserId = userId;
		}
	}
}
