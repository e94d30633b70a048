/*
 * Links a Facebook account through an auth command. When a known social id is given, it sends that
 * id as reconnect data. On success it logs the registration and the network connection, then
 * stores the Facebook id on the local social user.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Logging;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook.Commands
{
	public class ConnectFacebookCmd : BaseAuthExtCmd<ConnectFacebookCmd.Input, ConnectFacebookCmd.Output>
	{
		public ConnectFacebookCmd(string knownSocialId = null, bool incognitoMode = true)
			: base("ConnnectToFacebookEx", true)
		{
			// If the id can't be parsed it yields null, so no reconnect data is sent.
			var knownUserId = GameServerCredentials.TryGetSocialIdFromString(knownSocialId);

			Init(new Input
			{
				IncognitoMode = incognitoMode,
				ReconnectData = knownUserId == null ? null : new FbAccountReconnectDto { KnownFbUserId = knownUserId.Value }
			});
		}

		protected override void OnOk(Input input, Output output)
		{
			// A server-side refusal arrives as Error in a successful response. In that case
			// nothing is logged or stored.
			if (output.Error != null)
			{
				return;
			}
			AppModel.Social.Facebook.TrackingManager.LogCompleteRegistration("fb");
			new LogNetworkConnectionCmd(NetworkId.Facebook).Execute();
			if (AppModel.Settings.SocialUser == null)
			{
				return;
			}
			// Taken from the request DTO, not from output. Output only carries an error.
			AppModel.Settings.SocialUser.Data.FacebookId = Request.Dto.CurrentLoggedFbUser.UserId;
			// The incognito flag is only saved locally on reconnect. A first-time link leaves the
			// stored value as it was.
			if (input.ReconnectData != null)
			{
				AppModel.Settings.SocialUser.Data.IncognitoMode = input.IncognitoMode;
			}
		}

		public class Input
		{
			[JsonAttribute(("r"))]
			public FbAccountReconnectDto ReconnectData;
			[JsonAttribute(("p"))]
			public bool IncognitoMode;
		}

		public class ConnectFbAccountError
		{
			[JsonAttribute(("i"))]
			public long UserId;
			[JsonAttribute(("e"))]
			public bool BoundToGlobalId;
			[JsonAttribute(("v"))]
			public bool BoundToViber;
			[JsonAttribute(("c"))]
			public int Code;
		}

		public class FbAccountReconnectDto
		{
			[JsonAttribute(("k"))]
			public long KnownFbUserId;
		}

		public class Output
		{
			[JsonAttribute(("e"))]
			public ConnectFbAccountError Error;
		}

	}
}
