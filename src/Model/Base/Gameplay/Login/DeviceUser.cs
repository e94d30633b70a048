/*
 * Credentials a device keeps for one user: a primary id and key plus optional global, Facebook and
 * Viber credentials.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class DeviceUser
    {
        [Json("c")]
        public PrimaryCredentials Credentials;
        [Json("g")]
        public GlobalAuthCredentials GlobalCredentials;
        [Json("f")]
        public FacebookCredentials FacebookCredentials;
        [Json("v")]
        public ViberCredentials ViberCredentials;

        /// <summary>
        /// A guest has primary credentials and none of the three linked kinds; linking any one of
        /// them makes the user non-guest.
        /// </summary>
        public bool IsGuest
        {
            get { return Credentials != null && GlobalCredentials==null && FacebookCredentials==null && ViberCredentials==null; }
        }
        public bool IsGlobalWithoutPassword
        {
            get { return GlobalCredentials != null && GlobalCredentials.Password == null; }
        }
    }
}
