/*
 * Decides whether an alliance rank may perform an action. Leader is always allowed. Every other
 * rank is looked up in the alliance's own rank-to-flags map, or in the static default map when the
 * alliance has none, and its stored bits are tested against the requested flag.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public abstract class AlliancePermissionWrapperReadOnly	:	IAllianceWrapper
	{
		protected AllianceGameData	GameData;

		protected AlliancePermissionWrapperReadOnly()
		{
		}

		void IAllianceWrapper.InitImpl( Alliance alliance )
		{
			GameData = alliance.GameData.MustBeUpdatable();
		}

		public bool																HasPermission		( AllianceMemberRankId rank, AlliancePermissionType actionType )
		{
			if( rank == AllianceMemberRankId.Leader )
			{
				return true;
			}

			var permissionByRank	=	GameData.PermissionData == null || GameData.PermissionData.PermissionByRank == null?
					StaticData.Current.AllianceData.PermissionByRank :
					GameData.PermissionData.PermissionByRank;

			// A rank with no entry in the chosen map is denied every action.
			if( permissionByRank == null || !permissionByRank.ContainsKey( ( int ) rank ) )
			{
				return false;
			}

			var permission	= (AlliancePermissionType) permissionByRank[ (int) rank ];

			// Example: stored flags 6 allow an action flag of 2 but deny 1. Passing a combined
			// flag succeeds if any one of its bits is set.
			return ( permission & actionType ) != 0;
		}
	}
}
