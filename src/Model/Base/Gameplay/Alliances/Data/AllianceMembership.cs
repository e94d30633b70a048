/*
 * Membership state of an alliance, plus the AllianceInvitation record used in InvitationsSent.
 * Update replaces every field with other's value, sharing lists and dictionaries by reference. It
 * then enqueues the members, requests and invitations events each time, whether or not anything
 * differed; CalcHash returns 0.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceInvitation
	{
		[Json("u")]
		public long UserId;

		[Json("i")]
		public long InviterUserId;

		[Json("d")]
		public DateTime Date;
	}

	public class AllianceMembershipData : IUpdatable<AllianceMembershipData>
	{
		[Json("m")]
		public List<AllianceMember> Members;

		[Json("l")]
		public int MembersLimit;

		[Json("n")]
		public bool NewMembersEnabled;

		/// <summary>
		/// Nullable, so a missing level requirement stays distinct from any numeric level.
		/// </summary>
		[Json("r")]
		public int? RequiredMemberLevel;

		[Json("mc")]
		public int MobilizersCount;

		[Json("mm")]
		public int MembersAddedByMobilizersCnt;

		[Json("a")]
		public Assets.Model.Base.Common.Settings.Language Language;

		[Json("j")]
		public int AllianceMembersLevel;

		[Json("c")]
		public List<AllianceRequest> RequestsReceived;

		[Json("i")]
		public List<AllianceInvitation> InvitationsSent;

		[Json("d")]
		public Dictionary<long, DateTime> RemovedMembers;

		[Json("u")]
		public DateTime? LastTimeMembersUpdated;

		public void Update(UserEditContext user, AllianceMembershipData other)
		{
			Members = other.Members;
			MembersLimit = other.MembersLimit;
			NewMembersEnabled = other.NewMembersEnabled;
			RequiredMemberLevel = other.RequiredMemberLevel;
			MobilizersCount = other.MobilizersCount;
			MembersAddedByMobilizersCnt = other.MembersAddedByMobilizersCnt;
			Language = other.Language;
			AllianceMembersLevel = other.AllianceMembersLevel;
			RequestsReceived = other.RequestsReceived;
			InvitationsSent = other.InvitationsSent;
			RemovedMembers = other.RemovedMembers;
			LastTimeMembersUpdated = other.LastTimeMembersUpdated;

			// Queued only after every field is assigned, so the three events always describe the
			// complete new state.
			user.Alliance.Membership.MembersChanged.Enqueue();
			user.Alliance.Membership.RequestsChanged.Enqueue();
			user.Alliance.Membership.IvitationsChanged.Enqueue();
		}

		public int CalcHash()
		{
			return 0;
		}
	}
}
