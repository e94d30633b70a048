/*
 * Sends the list of friend ids to "SetFriendUserIds" and expects no result.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Facebook
{
	public class SetFriendUserIdsCmd : GameCmdNoResult<List<string>>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public SetFriendUserIdsCmd(List<string> ids)
		{
			Init("SetFriendUserIds", ids);
		}

		protected override void OnOk()
		{
		}

		protected override void OnError(FaultDto faultDto)
		{
			// Aborted commands log nothing. Other failures log a warning with the request tag, the
			// response's fault and the connection's error counters.
			if (!ExplicitlyAborted)
			{
				Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
			}
		}
	}
}
