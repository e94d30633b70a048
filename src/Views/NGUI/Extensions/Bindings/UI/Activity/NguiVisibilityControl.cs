using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
    /// <summary>
    /// Shows or hides an object's widgets, its children's included, without deactivating it.
    /// </summary>
    public static class NguiVisibilityControl
    {
        public static void SetVisible(GameObject item, bool visible)
        {
            foreach (var widget in item.GetComponentsInChildren<UIWidget>(true))
                widget.enabled = visible;
        }
    }
}
