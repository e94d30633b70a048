using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    public class FacebookPermission
    {
        [Json.JsonAttribute("permission")]
        public string Name;
        [Json.JsonAttribute("status")]
        public string Status;
    }

    /// <summary>
    /// Permission names as Facebook reports them. A permission counts only when its status is
    /// "granted".
    /// </summary>
    public class FacebookPermissions
    {
        public const string Info = "public_profile";
        public const string Friends = "user_friends";
        public const string Publish = "publish_actions";
        public const string Email = "email";

        [Json.JsonAttribute("data")]
        public List<FacebookPermission> Data;

        public bool HasPermission(string key)
        {
            if(string.IsNullOrEmpty(key))
            {
                return false;
            }

            if(Data == null || Data.Count == 0)
            {
                return false;
            }

            // If a name appears twice, only the first entry decides.
            var permission = Data.FirstOrDefault(p => p.Name != null && p.Name.Equals(key));

            return permission != null && permission.Status.Equals("granted");
        }

        public List<string> GetPermissionsList()
        {
            if(Data == null)
            {
                return new List<string>();
            }

            var result = new List<string>();

            foreach (var p in Data)
            {
                if (p.Status.Equals("granted"))
                {
                    // Names are lowercased, so callers must compare against lowercase names like
                    // the constants above.
                    result.Add(p.Name.ToLower());
                }
            }

            return result;
        }

        public FacebookPermissions()
        {
        }
    }
}
