/*
 * Copies Parent's size onto Target, swapping width and height unless SwapHeightAndWidth is off, in
 * edit mode too. Start subscribes to Parent's size changes and applies once; the attributes name
 * Unsubscribe to run before Parent is edited and Start after it.
 */
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Rulers
{
  [ExecuteInEditMode]
  public class WidgetNonAnchorSizeUpdater : MonoBehaviour
  {
    [ObservableProperty(EditedCallbackName = "Start", PreEditCallback = "Unsubscribe")]
    public UIWidget Parent;

    [ObservableProperty(EditedCallbackName = "UpdateTarget")]
    public UIWidget Target;

    public bool SwapHeightAndWidth = true;

    protected void Unsubscribe()
    {
      if (Parent != null)
        Parent.OnSizeChanged -= UpdateTarget;
    }

    protected void Start()
    {
      if (Parent != null)
        Parent.OnSizeChanged += UpdateTarget;

      UpdateTarget();
    }

    [ContextMenu("Update Target")]
    protected void UpdateTarget()
    {
      if (Target == null || Parent == null) return;
      // Example: a 100x20 parent with swapping on gives a 20x100 target.
      Target.SetDimensions(
        !SwapHeightAndWidth ? Parent.width : Parent.height,
        !SwapHeightAndWidth ? Parent.height : Parent.width);
    }
  }
}
