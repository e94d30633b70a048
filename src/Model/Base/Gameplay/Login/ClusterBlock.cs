/*
 * Login data stored for one cluster: its guest and non-guest users, the cluster's connection data
 * and hash, and an opaque string.
 */
using Assets.Model.Base.Common.Settings;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ClusterBlock
    {
        [Json("g")]
        public DeviceUser Guest;

        [Json("n")]
        public DeviceUser NonGuest;

        [Json("h")]
        public string ClusterHash;

        [Json("c")]
        public GameCluster Cluster;

        [Json("t")]
        public string TransparentData;

        /// <summary>
        /// Returns NonGuest when set, otherwise Guest, which may itself be null.
        /// </summary>
        public DeviceUser GetUserByPriority()
        {
            return NonGuest ?? Guest;
        }
    }
}
