/*
 * Holds a Facebook profile as parsed from Graph-style JSON keys, with picture, permissions and app
 * requests nested as their own types.
 */
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
	public class FacebookAccountInfo
	{
		public bool IsMale
		{
			// True unless the value is exactly "female", compared with case. So "Female", null and
			// "" all give true.
			get { return string.IsNullOrEmpty(Gender) || !Gender.Equals("female"); }
		}

		[JsonAttribute("id")]
		public long Id;
		[JsonAttribute("name")]
		public string Name;
		[JsonAttribute("email")]
		public string Email;
		[JsonAttribute("first_name")]
		public string FirstName;
		[JsonAttribute("last_name")]
		public string SecondName;
		[JsonAttribute("locale")]
		public string Locale;
		[JsonAttribute("link")]
		public string LinkToProfile;
		[JsonAttribute("timezone")]
		public int TimeZone;
		[JsonAttribute("gender")]
		public string Gender;
		[JsonAttribute("picture")]
		public FacebookPicture Picture;
		[JsonAttribute("permissions")]
		public FacebookPermissions Permissions;
		[JsonAttribute("apprequests")]
		public FacebookRequests Requests;
	}
}
