using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Network.LogServer
{
	/// <summary>
	/// Where and whether client logs are sent. The sign-in reply names no log server, so the
	/// service stays off.
	/// </summary>
	public class LogServiceSettings
	{
		public string Url { get; private set; }
		public bool IsEnabled { get; private set; }
		public bool StackTraceEnabled { get; private set; }
		public List<string> NetworkTestUrls { get; private set; }

		public static LogServiceSettings Create(SignInResultDto dto)
		{
			return new LogServiceSettings();
		}
	}
}
