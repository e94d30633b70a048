/*
 * Sends the player's friend ids to the game server. Nothing is done with the result on success.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Common.SocialInteraction
{
	public class SetFriendUserIdsCmd : GameCmdNoResult<List<string>>
	{
		public SetFriendUserIdsCmd(List<string> ids)
		{
			Init("SetFriendUserIds", ids);
		}

		protected override void OnOk()
		{

		}
	}
}
