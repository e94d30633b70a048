using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    public class FacebookPicture
    {
        [Json.JsonAttribute("data")]
        public FacebookPictureData Data;
    }

    public class FacebookPictureData
    {
        [Json.JsonAttribute("url")]
        public string Url;
        /// <summary>
        /// The Graph API sets this when the user has no own picture and the url points to the
        /// default silhouette.
        /// </summary>
        [Json.JsonAttribute("is_silhouette")]
        public bool IsSilhouette;
    }
}
