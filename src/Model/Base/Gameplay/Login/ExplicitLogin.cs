/*
 * Describes a login the user explicitly asked for, with factory methods for each kind. Global,
 * Facebook and Viber each set one credential kind plus an optional cluster id. Cluster sets only a
 * cluster id, and NewGame also marks a new guest. Credentials for Facebook and Viber come from the
 * app's social services at call time.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ExplicitLoginData
    {
        /// <summary>
        /// When true, a fresh guest is requested instead of using existing credentials.
        /// </summary>
        [Json("n")]
        public bool NewGuest;

        [Json("c")]
        public int? ClusterId;

        [Json("f")]
        public FacebookCredentials FacebookCredentials;

        [Json("g")]
        public GlobalAuthCredentials GlobalCredentials;

        [Json("v")]
        public ViberCredentials ViberCredentials;

        /// <summary>
        /// Unlike the DeviceUser check, this also requires a non-null email, so credentials with
        /// both fields null do not count as passwordless.
        /// </summary>
        public bool IsGlobalWithoutPassword
        {
            get { return GlobalCredentials != null && GlobalCredentials.Email!=null && GlobalCredentials.Password == null; }
        }
    }

    public static class ExplicitLogin
    {
        public static ExplicitLoginData Global(string email, string password, int? clusterId = null)
        {
            return new ExplicitLoginData
                       {
                           ClusterId = clusterId,
                           GlobalCredentials = new GlobalAuthCredentials(email, password)
                       };
        }
        /// <summary>
        /// Calls the Facebook service each time, so the token reflects its state at that moment;
        /// with no argument, ClusterId stays null.
        /// </summary>
        public static ExplicitLoginData Facebook(int? clusterId = null)
        {
            return new ExplicitLoginData
                       {
                           ClusterId = clusterId,
                           FacebookCredentials = AppModel.Social.Facebook.CreateCredentials()
                       };
        }
        public static ExplicitLoginData Viber(int? clusterId = null)
        {
            return new ExplicitLoginData
                       {
                           ClusterId = clusterId,
                           ViberCredentials = AppModel.Social.Viber.CreateCredentials()
                       };
        }
        /// <summary>
        /// Carries a cluster id and no credentials; NewGuest stays false.
        /// </summary>
        public static ExplicitLoginData Cluster(int clusterId)
        {
            return new ExplicitLoginData
                       {
                           ClusterId = clusterId,
                       };
        }
        /// <summary>
        /// Same as Cluster, but with NewGuest set, asking for a new guest in the given cluster.
        /// </summary>
        public static ExplicitLoginData NewGame(int clusterId)
        {
            return new ExplicitLoginData
                       {
                           NewGuest = true,
                           ClusterId = clusterId,
                       };
        }
    }
}
