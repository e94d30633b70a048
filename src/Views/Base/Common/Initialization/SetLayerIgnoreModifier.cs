/*
 * Marks an object whose layer SetLayer leaves alone; Recursively shields its children.
 */
namespace Assets.Views.Base.Common.Initialization
{
    using UnityEngine;

    public class SetLayerIgnoreModifier : MonoBehaviour
    {
        public bool Recursively = true;
    }
}
