/*
 * Holds a user's social-network profile as a plain serializable record. Each public field maps to
 * a short JSON key through JsonAttribute, and the only logic is a ToString that formats a few of
 * the fields.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Users.Data
{
	public class UserSocialData
	{
		[JsonAttribute("i")]
		public string SocialId;

		/// <summary>
		/// SocialProfile address in social network.
		/// </summary>
		[JsonAttribute("s")]
		public string ProfileUrl;

		[JsonAttribute("n")]
		public string FullName;

		[JsonAttribute("u")]
		public string PhotoUrl;

		[JsonAttribute("x")]
		public string Sex;

		[JsonAttribute("l")]
		public string Locale;

		/// <summary>
		/// Social network client data.
		/// </summary>
		[JsonAttribute("d")]
		public string CustomData;

		[JsonAttribute("a")]
		public bool IsApproved;

		[JsonAttribute("fem")]
		public string FacebookEmail;

		[JsonAttribute("f")]
		public string FacebookId;

		[JsonAttribute("gi")]
		public long BraredexGlobalId;

		[JsonAttribute("se")]
		public string SocialEmail;

		[JsonAttribute("im")]
		public bool IncognitoMode;

		[JsonAttribute("p")]
		public List<string> FbPermissions;

		[JsonAttribute("atd")]
		public string AuthTransparentData;

		public override string ToString()
		{
			// Includes just the social id, full name, photo URL and sex; the email, Facebook,
			// permission and custom-data fields are left out of the text.
			return string.Format("SI:{0},FullName:{1},Photo:{2},Sex:{3}", SocialId, FullName, PhotoUrl, Sex);
		}
	}
}
