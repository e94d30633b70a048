/*
 * One address-book entry from the Viber server, parsed from the Name, Photo and Has keys.
 */
using Json;
#region using


#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    public class ViberContactData
    {
        [Json("Name")] public string Name;
        [Json("Photo")] public string PhotoId;
        [Json("Has")] public bool Has;
    }
}
