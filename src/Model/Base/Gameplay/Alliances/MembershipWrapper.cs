/*
 * Write side of an alliance's membership data, layered over the read-only wrapper's getters.
 * Setters and adds write through EditData, which creates the membership data when it is missing.
 * Removals check the existing Data instead and do nothing when it is absent. Each change to the
 * members, invitations or requests enqueues its matching change event, and removals enqueue one
 * only when something was actually removed.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public class MembershipWrapper	:	MembershipWrapperReadOnly
	{
		public new bool NewMembersEnabled
		{
			get { return base.NewMembersEnabled; }
			set { EditData().NewMembersEnabled = value; }
		}

		public new int? RequiredMemberLevel
		{
			get { return base.RequiredMemberLevel; }
			set { EditData().RequiredMemberLevel = value; }
		}

		public new Language Language
		{
			get { return base.Language; }
			set { EditData().Language = value; }
		}

		/// <summary>
		/// Creating the data on first write keeps setters and adds off null, while removals never
		/// leave behind empty data.
		/// </summary>
		private AllianceMembershipData EditData()
		{
			if( GameData.MembershipData == null )
			{
				GameData.MembershipData = new AllianceMembershipData();
			}
			return GameData.MembershipData;
		}

		public void AddMember( AllianceMember member )
		{
			var data = EditData();
			if( data.Members == null ) data.Members = new List<AllianceMember>();
			// Any entry with the same UserId is dropped first, so adding a member again replaces
			// it instead of duplicating it.
			data.Members.RemoveAll( m => m.UserId == member.UserId );
			data.Members.Add( member );
			MembersChanged.Enqueue();
		}

		public void RemoveMember( AllianceMember member )
		{
			if( Data == null || Data.Members == null ) return;
			if( Data.Members.RemoveAll( m => m.UserId == member.UserId ) > 0 )
			{
				MembersChanged.Enqueue();
			}
		}

		public void AddInvitation( AllianceInvitation invitation )
		{
			var data = EditData();
			if( data.InvitationsSent == null ) data.InvitationsSent = new List<AllianceInvitation>();
			// Unlike AddMember, this does not check for duplicates, so a second invitation to the
			// same user is kept, and RemoveInvitation then removes both by UserId.
			data.InvitationsSent.Add( invitation );
			IvitationsChanged.Enqueue();
		}

		public void RemoveInvitation( AllianceInvitation invitation )
		{
			if( Data == null || Data.InvitationsSent == null ) return;
			if( Data.InvitationsSent.RemoveAll( i => i.UserId == invitation.UserId ) > 0 )
			{
				IvitationsChanged.Enqueue();
			}
		}

		public void RemoveRequestReceived( AllianceRequest request )
		{
			if( Data == null || Data.RequestsReceived == null ) return;
			if( Data.RequestsReceived.RemoveAll( r => r.UserId == request.UserId ) > 0 )
			{
				RequestsChanged.Enqueue();
			}
		}

		public void RemoveAllRequestReceived()
		{
			// Returning on an empty list means no change event is queued when nothing was cleared.
			if( Data == null || Data.RequestsReceived == null || Data.RequestsReceived.Count == 0 ) return;
			Data.RequestsReceived.Clear();
			RequestsChanged.Enqueue();
		}
	}
}
