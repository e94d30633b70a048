/*
 * Per-widget spacing that line layouts add before this child instead of their shared Gap.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;

using UnityEngine;

namespace Assets.Views.Base.Common.Layouts
{
    [AddComponentMenu("Braredex/UI/Layouts/Layout Gap")]
    public class LayoutGap : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "ExecuteLayout")]
        public Vector2 Gap;
    }
}
