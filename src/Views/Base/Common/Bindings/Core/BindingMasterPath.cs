/*
 * Component whose MasterPath is prepended to the paths of bindings below it at the matching depth.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.Core
{
    [AddComponentMenu("NGUI/NData/Master Path")]
    public class BindingMasterPath : MonoBehaviour
    {
        public string MasterPath = string.Empty;
    }
}
