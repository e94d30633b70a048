/*
 * Reads failover options from the sign-in parameters: the first entry starting with "failover:"
 * carries JSON after the first colon, so "failover:{"e":true}" yields ExtendedReadTimeoutEnabled
 * true.
 */
using System;
using Assets.Model.Base.Gameplay.Login;
using Json;

namespace Assets.Model.Base.Network.HttpServer.Failover
{
	public class FailoverSettings
	{
		[Json.Json("e")]
		public bool ExtendedReadTimeoutEnabled;

		[Json.Json("t")]
		public int[] Timeouts;

		public static FailoverSettings Create(SignInResultDto dto)
		{
			var settingsParameter = dto.SignInParameters
				.Find(p => p != null && p.StartsWith("failover:"));

			if (settingsParameter == null)
			{
				// With no such entry the result holds defaults: extended timeout off and Timeouts
				// null.
				return new FailoverSettings();
			}

			var parameterValueIndex = settingsParameter.IndexOf(':');
			var settingsData = settingsParameter.Substring(parameterValueIndex + 1);
			return JsonMain.FromJsonStr<FailoverSettings>(settingsData, false);
		}
	}
}
