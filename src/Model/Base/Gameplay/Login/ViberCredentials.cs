/*
 * Viber user id and access token sent for login. The class has one constructor, and it takes both
 * values.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ViberCredentials
    {
        [Json("i")]
        public string UserId;

        [Json("a")]
        public string AccessToken;

        public ViberCredentials(string userId, string accessToken)
        {
            UserId = userId;
            AccessToken = accessToken;
        }
    }
}
