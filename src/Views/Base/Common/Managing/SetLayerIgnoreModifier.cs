/*
 * Marker component carrying a Recursively flag, true by default.
 */
namespace Assets.Views.Base.Common.Managing
{
    using UnityEngine;
    public class SetLayerIgnoreModifier : MonoBehaviour
    {
        public bool Recursively = true;
    }
}
