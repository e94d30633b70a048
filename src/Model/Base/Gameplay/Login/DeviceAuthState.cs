/*
 * Device-side auth state: known cluster blocks keyed by cluster id, the current cluster id, and an
 * opaque string.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class DeviceAuthState
    {
        [Json("u")]
        public Dictionary<int, ClusterBlock> ClusterIdToBlock;

        [Json("c")]
        public int? CurrentClusterId;

        [Json("t")]
        public string TransparentData;

        /// <summary>
        /// Starts with an empty map; CurrentClusterId stays null until it is assigned.
        /// </summary>
        public DeviceAuthState()
        {
            ClusterIdToBlock = new Dictionary<int, ClusterBlock>();
        }
    }
}
