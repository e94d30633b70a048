namespace Assets.Model.Base.Common.Settings
{
	/// <summary>
	/// Holds the auth server URL passed in at construction.
	/// </summary>
	public class AuthServerSettings
	{
		public readonly string AuthUrl;

		public AuthServerSettings(string authUrl)
		{
			AuthUrl = authUrl;
		}
	}
}
