/*
 * Sets a widget's height from the y of each size and rewrites its width with the current
 * localSize.x truncated to int, e.g. 120.7 becomes 120.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Widget Height Binding")]
    internal class MultiWidgetHeightBinding : MultiWidgetSizeBinding
    {
        protected override void SetWidgetSize(Vector2 size)
        {
            if (WidgetReceiver == null)
            {
                return;
            }

            WidgetReceiver.width = (int)WidgetReceiver.localSize.x;
            WidgetReceiver.height = (int) size.y;
        }
    }
}
