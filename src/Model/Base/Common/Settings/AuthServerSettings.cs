/*
 * Holds the auth server URL, fixed at construction, and credentials that callers may assign later.
 */
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings
{
	public class AuthServerSettings
	{
		public readonly string AuthUrl;
		public AuthServerUserCredentials Credentials;

		public AuthServerSettings(string authUrl)
		{
			AuthUrl = authUrl;
		}
	}
}
