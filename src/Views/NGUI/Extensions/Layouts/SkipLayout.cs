/*
 * A component with no fields or methods, adding no behaviour of its own.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    public class SkipLayout : MonoBehaviour
    {
    }
}
