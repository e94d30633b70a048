/*
 * Sets the user's incognito flag through the auth command "SetAllowShowProfile", sending the app
 * id, the auth credentials, the Facebook credentials and the wanted mode.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Facebook
{
	public class SetIncognitoModeCmd : AuthCmd<SetIncognitoModeCmd.Input, Void>
	{
		public SetIncognitoModeCmd(FacebookCredentials fbFacebookCredentials, bool incognitoMode)
		{
			Input input = new Input
			{
				AppId = BuildSettings.ApplicationId,
				Credentials = AppModel.Settings.AuthServer.Credentials,
				FacebookCredentials = fbFacebookCredentials,
				IncognitoMode = incognitoMode
			};

			Init("SetAllowShowProfile", input);
		}

		protected override void OnOk()
		{
			// Copies the mode from the sent request only after the server accepts it, so a
			// rejected call leaves the local SocialUser data unchanged.
			AppModel.Settings.SocialUser.Data.IncognitoMode = Request.Dto.IncognitoMode;
		}

		public class Input
		{
			[JsonAttribute("g")]
			public int AppId;

			[JsonAttribute("i")]
			public AuthServerUserCredentials Credentials;

			[JsonAttribute("f")]
			public FacebookCredentials FacebookCredentials;

			/// <summary>
			/// Key "a" carries the requested mode on the wire.
			/// </summary>
			[JsonAttribute("a")]
			public bool IncognitoMode;
		}
	}
}
