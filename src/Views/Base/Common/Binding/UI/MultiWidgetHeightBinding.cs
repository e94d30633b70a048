/*
 * Applies only the height of the selected size to the widget. The width is rewritten from the
 * widget's current local size, so it keeps its present value.
 */
using UnityEngine;
using Assets.Views.Base.Common.Binding.Core;

namespace Assets.Views.Base.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Multi Widget Height Binding")]
    internal class MultiWidgetHeightBinding : MultiWidgetSizeBinding
    {
        protected override void SetWidgetSize(Vector2 size)
        {
            if (WidgetReceiver == null)
                return;

            WidgetReceiver.width = (int) WidgetReceiver.localSize.x;
            WidgetReceiver.height = (int) size.y;
        }
    }
}
