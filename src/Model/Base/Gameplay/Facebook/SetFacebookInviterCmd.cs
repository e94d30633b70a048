/*
 * Asks the auth server, through "SetFacebookInviter", for the user who invited this Facebook
 * account. The request carries the build's app id, the stored auth credentials and the Facebook
 * credentials. The caller reads the response itself, because OnOk does nothing.
 */
using Assets.Dependencies.Build;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.AuthServer;
using Json;

namespace Assets.Model.Base.Gameplay.Facebook
{
	public class SetFacebookInviterCmd : AuthCmd<SetFacebookInviterCmd.Input, SetFacebookInviterCmd.Output>
	{
		public SetFacebookInviterCmd(FacebookCredentials credentials)
		{
			Input input = new Input
			{
				AppId = BuildSettings.ApplicationId,
				Credentials = AppModel.Settings.AuthServer.Credentials,
				FacebookCredentials = credentials
			};
			Init("SetFacebookInviter", input);
		}

		protected override void OnOk()
		{
		}

		public class Input
		{
			/// <summary>
			/// Keys "g", "i" and "f" are the JSON field names on the wire, so renaming them changes
			/// the request format.
			/// </summary>
			[JsonAttribute("g")]
			public int AppId;

			[JsonAttribute("i")]
			public AuthServerUserCredentials Credentials;

			[JsonAttribute("f")]
			public FacebookCredentials FacebookCredentials;
		}

		public class Output
		{
			/// <summary>
			/// Null when the server names no inviter. SetInviterCmd treats a null here as an error.
			/// </summary>
			[JsonAttribute("i")]
			public long? InviterUserId;
		}
	}
}
