/*
 * New cluster hash and cluster connection data that replace the current ones.
 */
using Assets.Model.Base.Common.Settings;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class ReplaceConnectionDataParams
    {
        [Json("h")]
        public string ClusterHash;

        [Json("d")]
        public GameCluster Cluster;
    }
}
