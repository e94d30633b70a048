/*
 * Stores an inviter's social id in the user's common game data, through a user-edit command tagged
 * with the Profile event category.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Facebook
{
	public class SetUserInviterCmd : UserEditCmd<SetUserInviterCmd.Input, Void>
	{
		public SetUserInviterCmd(string socialId)
		{
			EventCategory = EventCategory.Profile;
			Init("SetUserInviter", new Input { InviterSocialId = socialId });
		}

		protected override void Edit(UserEditContext user, Input input, Void output)
		{
			// Writes the id sent in the request into RawGameData.CommonData.InviterSocialId.
			user.RawGameData.CommonData.InviterSocialId = input.InviterSocialId;
		}

		public class Input
		{
			[JsonAttribute("i")]
			public string InviterSocialId;
		}
	}
}
