/*
 * Sends the already serialized Facebook business ids string to the game server as a user command
 * with no result.
 */
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class SetFacebookBusinessIdsCmd : UserCmd<string, Void>
	{
		public SetFacebookBusinessIdsCmd(string businessIdsSerialized)
		{
			Init("SetFacebookBusinessIds", businessIdsSerialized);
		}
	}
}
