// Stands in for the Facebook SDK's AccessToken. Nobody signs in to Facebook here, so there is never
// a current token.
namespace Facebook.Unity
{
    public class AccessToken
    {
        /// <summary>
        /// Always null: no one is signed in.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }
}
