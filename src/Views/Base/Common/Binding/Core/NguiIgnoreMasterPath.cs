/*
 * Tells a binding on the same object how many of the nearest NguiMasterPath components to skip.
 */
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Common.Binding.Core
{
    public class NguiIgnoreMasterPath : UnityEngine.MonoBehaviour
    {
        public int IgnoreCount = 1;
    }
}
