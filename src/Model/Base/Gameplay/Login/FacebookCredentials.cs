/*
 * Facebook user id and access token sent for login.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class FacebookCredentials
    {
        [Json("i")]
        public string UserId;
        [Json("a")]
        public string AccessToken;
    }
}
