/*
 * Abstract widget comparer a layout can carry; each subclass decides what Reverse flips.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    public abstract class LayoutSort : MonoBehaviour
    {
        public bool Reverse;

        public abstract int Sort(UIWidget a, UIWidget b);
    }
}
