// Stands in for the Facebook SDK's AccessToken: the token of the one local test identity while it
// is signed in (FB.LogInWithReadPermissions), null otherwise.
namespace Facebook.Unity
{
    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        /// <summary>
        /// Null while no one is signed in.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }
}
