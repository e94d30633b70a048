/*
 * Holds the id, name and namespace of a Facebook application, read from JSON.
 */
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
	public class FacebookApplication
	{
		[JsonAttribute("id")]
		public long Id;
		[JsonAttribute("name")]
		public string Name;
		[JsonAttribute("namespace")]
		public string Namespace;
	}
}
