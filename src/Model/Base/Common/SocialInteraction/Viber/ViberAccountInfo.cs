/*
 * Plain holder for a Viber account's id, name and photo id.
 */
namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    public class ViberAccountInfo
    {
        public string Id;
        public string Name;
        public string PhotoId;
    }
}
