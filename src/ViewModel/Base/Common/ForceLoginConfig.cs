/*
 * Serializable login settings that TryGetDeviceUser turns into a DeviceUser. A numeric SocialId
 * with an AuthSecurityKey gives primary credentials. An Email with a Password gives global
 * credentials, with the password MD5-hashed unless PassIsMd5 marks it as already hashed. If
 * neither pair is complete the result is null, and a non-numeric SocialId is skipped without
 * error.
 */
using System;

using Assets.Model.Base;
using Assets.Model.Base.Data;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Localization;

namespace Assets.ViewModel.Base.Common
{
	[Serializable]
	public class ForceLoginConfig
	{
		public int ClusterId;
		public string SocialId;
		public string Email;
		public string Password;
		public bool PassIsMd5;
		public string AuthSecurityKey;

		public DeviceUser TryGetDeviceUser()
		{
			var user = new DeviceUser();

			long socialId;
			if (!String.IsNullOrEmpty(SocialId) && !String.IsNullOrEmpty(AuthSecurityKey) &&
			    Int64.TryParse(SocialId, out socialId))
			{
				user.Credentials = new PrimaryCredentials(socialId, AuthSecurityKey);
			}

			if (!String.IsNullOrEmpty(Email) && !String.IsNullOrEmpty(Password))
			{
				if (PassIsMd5)
					user.GlobalCredentials = new GlobalAuthCredentials(Email, Password);
				else
					user.GlobalCredentials = new GlobalAuthCredentials(Email, SignatureUtils.GetMd5Hash(Password));
			}

			return user.Credentials == null && user.GlobalCredentials == null ? null : user;
		}
	}
}
