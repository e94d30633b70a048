/*
 * Read-only facade over the user's alliance. The user's own record (alliance id, rank, dates,
 * requests, invitations) comes from user data captured at construction, and alliance-wide data
 * comes from the Alliance that InitImpl binds. The constructor creates the five sub-wrappers.
 * InitImpl sets Alliance, binds each sub-wrapper to the same alliance, then queues OnChanged.
 * Until InitImpl runs Alliance is null, so members that read it directly need HasAlliance first.
 * Static helpers gather distinct user, alliance and tower ids.
 */
using System;
using System.Collections.Generic;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Data;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Alliances
{
    public abstract class AllianceWrapperReadOnly	:	IAllianceWrapper
	{
		/// <summary>
		/// Queued with Enqueue from InitImpl rather than raised inline.
		/// </summary>
		public readonly UserEvent					OnChanged				= new UserEvent( "Alliance.OnChanged" );

		protected readonly UserWrapper				User;
		protected Alliance							Alliance;
		protected UserAllianceData					UserAllianceData;

		protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		protected AllianceWrapperReadOnly( User user, UserWrapper userWrapper)
		{
			Alliance = null;
			// Fixed at construction, so user-side fields reflect that user data object, not a
			// later replacement.
			UserAllianceData	=	user.GameData.AllianceData.MustBeUpdatable();

			// The writable subclasses are created here but exposed only through read-only property
			// types.
			Membership			=	new MembershipWrapper();
			Permissions			=	new AlliancePermissionWrapper();
			Towers				=	new AllianceTowerWrapper();
			Missions			=	new AllianceMissionWrapper(user);
			Chat				=	new AllianceChatWrapper(user);

			User = userWrapper;
		}

		/// <summary>
		/// Each sub-wrapper is bound before OnChanged is queued, so listeners see consistent data.
		/// Alliance itself is assigned first.
		/// </summary>
		void IAllianceWrapper.InitImpl	(Alliance alliance)
		{
			Alliance = alliance;
			((IAllianceWrapper)Membership).InitImpl	(alliance);
			((IAllianceWrapper)Permissions).InitImpl(alliance);
			((IAllianceWrapper)Towers).InitImpl		(alliance);
			((IAllianceWrapper)Missions).InitImpl	(alliance);
			((IAllianceWrapper)Chat).InitImpl(alliance);

			OnChanged.Enqueue();
		}

		/// <summary>
		/// These read Alliance directly and throw when it is null, so check HasAlliance first.
		/// </summary>
		public AllianceAppearanceData				Appearance				=>	Alliance.GameData.AppearanceData;
		public AllianceDiplomacyData				Diplomacy				=>	Alliance.GameData.DiplomacyData;
		public AllianceAchievementData				Achievement				=>	Alliance.GameData.AchievementData;
		public AllianceMessageData					Message					=>  Alliance.GameData.MessageData;
		public AllianceAcademyData					Academy					=>  Alliance.GameData.AcademyData;
		public MembershipWrapperReadOnly			Membership				{ get; private set; }
		public AlliancePermissionWrapperReadOnly	Permissions				{ get; private set; }
		public AllianceTowerWrapperReadOnly			Towers					{ get; private set; }
		public AllianceMissionWrapperReadOnly		Missions				{ get; private set; }
		public AllianceChatWrapperReadOnly          Chat					{ get; private set; }


		//		Alliance Wrapper
		public	bool							HasAlliance					=>	UserAllianceData.AllianceId != null && Alliance != null;
		/// <summary>
		/// True while the user has an alliance id but no alliance is bound yet, so it is never true
		/// together with HasAlliance.
		/// </summary>
		public	bool							IsLoading					=>	Alliance == null && UserAllianceData.AllianceId != null;

		public	bool							UserInAlliance				=>	UserAllianceData.AllianceId != null;
		public	long?							UserAllianceId				=>	UserAllianceData.AllianceId;
	    /// <summary>
	    /// True only when an expected trial end is set and the normalized time is still before it.
	    /// </summary>
	    public	bool							UserIsTrial					=>	(UserTrialFinishExpectedDate != null && User.Normalization.Time < UserTrialFinishExpectedDate.Value);

		/// <summary>
		/// Uses the member record's rank from Membership, not UserRankId from the user's own data.
		/// </summary>
		public	bool							IsAllianceLead				=>
			HasAlliance																						&&
			CurrentMember != null																			&&
			CurrentMember.RankId == AllianceMemberRankId.Leader;

		public	AllianceMemberRankId?			UserRankId					=>	UserAllianceData.RankId;

		/// <summary>
		/// Looks up the member with the id AppModel.UserId in the bound membership data.
		/// </summary>
		public	AllianceMember					CurrentMember				=>	Membership.GetMember( AppModel.UserId );
		public	DateTime?						UserJoinDate				=>	UserAllianceData.JoinDate;
		public	DateTime?						UserTrialFinishExpectedDate	=>  UserAllianceData.TrialFinishExpectedDate;

		public	int								SegmentId					=>	Alliance.SegmentId;

 		public	int								TowerUpdatesToday			=>	UserAllianceData.TowerUpdatesToday;

		public int RatingLevelPosition
		{
			get { return Alliance.RatingLevelPos; }
		}

		public double RatingValue
		{
			get { return Alliance.RatingValue; }
		}

		/// <summary>
		/// True for Invited, Trainee or Recruit, and false when no current member is found.
		/// </summary>
		public bool HasLowRang
		{
			get
			{
				return CurrentMember != null && (CurrentMember.RankId == AllianceMemberRankId.Invited ||
						CurrentMember.RankId == AllianceMemberRankId.Trainee ||
						 CurrentMember.RankId == AllianceMemberRankId.Recruit);
			}
		}

		public bool HasOneOfThreeLowRangs
		{
			get
			{
				return CheckIsOneOfThreeLowRangs(CurrentMember);
			}
		}

		/// <summary>
		/// True for a non-null member whose rank is Invited, Trainee, Recruit or Staff. HasLowRang
		/// differs only by leaving out Staff.
		/// </summary>
		public bool CheckIsOneOfThreeLowRangs(AllianceMember member)
		{
			return member != null && (member.RankId == AllianceMemberRankId.Invited ||
					member.RankId == AllianceMemberRankId.Trainee ||
					 member.RankId == AllianceMemberRankId.Recruit ||
					  member.RankId == AllianceMemberRankId.Staff);
		}

		public	long									Revision			=>	Alliance.GameData.Revision;
		public	string									Name				=>	Alliance.Name;
		public	string									ShortName			=>	Alliance.GameData.AppearanceData.ShortName;
		public	long									Id					=>	Alliance.Id;

		public  bool                                    DeletionInProgress  =>  Alliance.GameData.DeletionInProgress;
		public  DateTime?                               DeletionTime        =>  Alliance.GameData.DeletionTime;
		//		Join Requests
		public ReadOnlyCollection<UserAllianceRequest>		UserAllianceRequests	=>	UserAllianceData.Requests		.AsReadOnly();
		/// <summary>
		/// Views over the user's own lists rather than copies, and they throw if either list is
		/// null.
		/// </summary>
		public ReadOnlyCollection<UserAllianceInvitation>	UserAllianceInvitations	=>	UserAllianceData.Invitations	.AsReadOnly();

		/// <summary>
		/// Returns an empty list instead of throwing while no alliance is bound.
		/// </summary>
		public List<long>											GetKnownUserIds		()
		{
			if( Alliance == null )
			{
				return new List<long>();
			}

			return GetKnownUserIds( Alliance.GameData );
		}

		//		Utils
		public static List<long>									GetKnownUserIds		( AllianceGameData gameData )
		{
			// The set removes duplicates, so a user who is both a member and invited appears once.
			// The list's order is not guaranteed.
			var result = new HashSet<long>();

			// Each of the three lists is skipped when null, but MembershipData itself must be
			// non-null.
			if( gameData.MembershipData.Members != null )
			{
				foreach( var member in gameData.MembershipData.Members )
				{
					result.Add( member.UserId );
				}
			}
			if( gameData.MembershipData.InvitationsSent != null )
			{
				foreach( var invitation in gameData.MembershipData.InvitationsSent )
				{
					result.Add( invitation.UserId );
				}
			}
			if( gameData.MembershipData.RequestsReceived != null )
			{
				foreach( var request in gameData.MembershipData.RequestsReceived )
				{
					result.Add( request.UserId );
				}
			}

			return result.ToList();
		}
	

		public List<long>											GetKnownAllianceIds()
		{
			if( Alliance == null )
			{
				return new List<long>();
			}

			return GetKnownAllianceIds( Alliance.GameData.KnownAllianceData );
		}

		public static List<long>									GetKnownAllianceIds	( KnownAllianceData knownData )
		{
			var result = new HashSet<long>();

			// Null known data gives an empty list. When it is non-null, both KnownAlliances and
			// KnownAllianceRequests must be non-null.
			if( knownData == null)
			{
				return result.ToList();
			}

			foreach( var alliance in knownData.KnownAlliances )
			{
				result.Add(alliance.AllianceId);
			}

			foreach( var request in knownData.KnownAllianceRequests)
			{
				// For a request, the id taken is the sending alliance's.
				result.Add(request.FromAllianceId);
			}

			return result.ToList();
		}

		public static List<long>									GetKnownTowerIds	( AllianceTowerData towerData)
		{
			if (towerData == null)
				return new List<long>();

			// ToList returns a copy, so callers can change it without touching the tower data.
			// OccupiedTowerIds must be non-null.
			return towerData.OccupiedTowerIds.ToList();
		}

	}
}
