/*
 * Holds a path string that NguiBaseBinding passes to AddMasterPath for bindings below this object
 * at the matching depth.
 */
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    [UnityEngine.AddComponentMenu("NGUI/NData/Master Path")]
    public class NguiMasterPath : UnityEngine.MonoBehaviour
    {
        public string MasterPath = string.Empty;
    }
}
