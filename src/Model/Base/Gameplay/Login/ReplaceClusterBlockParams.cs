/*
 * Parameters for replacing the stored block of one cluster.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ReplaceClusterBlockParams
    {
        [Json("c")]
        public int ClusterId;

        [Json("u")]
        public ClusterBlock ClusterBlock;
    }
}
