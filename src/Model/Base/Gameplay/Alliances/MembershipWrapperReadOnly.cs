/*
 * Exposes the bound alliance's membership lists and settings. Binding goes through the explicit
 * IAllianceWrapper.InitImpl, which stores the alliance's game data. Every getter then reads
 * through Data, which is null when nothing is bound or the game data has no membership data. In
 * that case each getter falls back to a neutral value: an empty sequence or list, 0, false, null
 * or the default Language. Requests and Invitations hand out read-only wrappers over the stored
 * lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Alliances
{
	/// <summary>
	/// Members, received requests and sent invitations of the bound alliance; empty until an
	/// alliance with membership data is bound.
	/// </summary>
	public abstract class MembershipWrapperReadOnly	:	IAllianceWrapper
	{
		public readonly UserEvent	MembersChanged		= new UserEvent( "Membership.MembersChanged" );
		public readonly UserEvent	RequestsChanged		= new UserEvent( "Membership.RequestsChanged" );
		public readonly UserEvent	IvitationsChanged	= new UserEvent( "Membership.IvitationsChanged" );

		protected AllianceGameData	GameData;

		protected MembershipWrapperReadOnly()
		{
		}

		void IAllianceWrapper.InitImpl( Alliance alliance )
		{
			// Passing null unbinds, so every getter returns its empty value again. This method can
			// only be called through the IAllianceWrapper interface.
			GameData = alliance == null ? null : alliance.GameData.MustBeUpdatable();
		}

		protected AllianceMembershipData Data
		{
			get { return GameData == null ? null : GameData.MembershipData; }
		}

		public IEnumerable<AllianceMember> Members
		{
			get { return Data == null || Data.Members == null ? Enumerable.Empty<AllianceMember>() : Data.Members; }
		}

		public ReadOnlyCollection<AllianceRequest> Requests
		{
			get { return ( Data == null || Data.RequestsReceived == null ? new List<AllianceRequest>() : Data.RequestsReceived ).AsReadOnly(); }
		}

		public ReadOnlyCollection<AllianceInvitation> Invitations
		{
			get { return ( Data == null || Data.InvitationsSent == null ? new List<AllianceInvitation>() : Data.InvitationsSent ).AsReadOnly(); }
		}

		public int MembersLimit
		{
			get { return Data == null ? 0 : Data.MembersLimit; }
		}

		public bool NewMembersEnabled
		{
			get { return Data != null && Data.NewMembersEnabled; }
		}

		public int? RequiredMemberLevel
		{
			get { return Data == null ? null : Data.RequiredMemberLevel; }
		}

		public Language Language
		{
			get { return Data == null ? default( Language ) : Data.Language; }
		}

		/// <summary>
		/// Null when the user is not a member.
		/// </summary>
		public AllianceMember GetMember( long userId )
		{
			// Null entries are skipped. If two members share a user id, the first one enumerated
			// is returned.
			return Members.FirstOrDefault( m => m != null && m.UserId == userId );
		}
	}
}
