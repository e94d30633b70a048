/*
 * Holds a per-widget Gap that LimitationLineLayout uses in place of its own gap before that
 * widget.
 */
using Assets.Views.Base.Common.Misc.Attributes;

using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Layouts
{
    [AddComponentMenu("Braredex/UI/Layouts/Layout Gap")]
    public class LayoutGap : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "ExecuteLayout")]
        public Vector2 Gap;
    }
}
