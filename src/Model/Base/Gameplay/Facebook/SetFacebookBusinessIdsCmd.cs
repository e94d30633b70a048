/*
 * Sends the serialized business-id string to the user command "SetFacebookBusinessIds", which
 * expects no result.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Facebook
{
	public class SetFacebookBusinessIdsCmd : UserCmd<string, Void>
	{
		public SetFacebookBusinessIdsCmd(string businessIdsSerialized)
		{
			Init("SetFacebookBusinessIds", businessIdsSerialized);
		}
	}
}
