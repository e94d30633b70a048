/*
 * Cluster id to make current; nullable, like the state's CurrentClusterId.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class SetClusterParams
    {
        [Json("c")]
        public int? ClusterId;
    }
}
