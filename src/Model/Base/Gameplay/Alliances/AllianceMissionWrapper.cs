/*
 * Adds the current user's troop-training power to the alliance mission counter when troops are
 * bought. Users with no alliance data, no rank, or a rank at or above Staff in enum order are
 * skipped. Otherwise the troop type's first-level attack points (for attacking troops) or defense
 * points (for defensive and recon troops) are multiplied by the count. The result is added to
 * TroopsTrainedPowerPoints, which the read-only base reads back as the TroopsTrained stat.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Alliances
{
	public class AllianceMissionWrapper	:	AllianceMissionWrapperReadOnly
	{

		public AllianceMissionWrapper( User user ) : base( user )
		{
		}

		public void			ProcessBuyTroops				( int typeId, long count )
		{
			var allianceData	=	UserGameData.AllianceData;

			if( allianceData == null ||
				allianceData.RankId == null ||
				allianceData.RankId >= AllianceMemberRankId.Staff
			)
			{
				return;
			}

			var data	= StaticData.GetObjectType( typeId );

			double power =	0;
			var kind	= data.TroopsInfo.KindId;

			switch( kind )
			{
				case TroopsKindId.Attacking:
					power	= data.TroopsInfo.LevelInfos[0].AttackPoints;
					break;
				case TroopsKindId.Defensive:
					power	= data.TroopsInfo.LevelInfos[0].DefensePoints;
					break;
				case TroopsKindId.Recon:
					power	= data.TroopsInfo.LevelInfos[0].DefensePoints;
					break;
			}

			// Example: buying 10 troops whose first level gives 5 points adds 50. Troop kinds
			// outside the three cases leave power at 0 and add nothing.
			allianceData.TroopsTrainedPowerPoints += power * count;
		}
	}
}
