/*
 * Keeps Target sized from Parent, by default with the two dimensions swapped; for example, a 1920
 * x 40 parent gives a 40 x 1920 target. It reapplies the size on every Parent.OnSizeChanged and
 * also runs in the editor.
 */
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Rulers
{
    [ExecuteInEditMode]
    public class WidgetNonAnchorSizeUpdater : MonoBehaviour
    {
        /// <summary>
        /// The attribute names Unsubscribe as the pre-edit callback and Start as the edited
        /// callback, so the size handler is detached from the old parent before it is attached to
        /// the new one.
        /// </summary>
        [ObservableProperty(EditedCallbackName = "Start", PreEditCallback = "Unsubscribe")]
        public UIWidget Parent;

        [ObservableProperty(EditedCallbackName = "UpdateTarget")]
        public UIWidget Target;

        public bool SwapHeightAndWidth = true;

        protected void Unsubscribe()
        {
            if (Parent != null)
            {
                Parent.OnSizeChanged -= UpdateTarget;
            }
        }

        protected void Start()
        {
            if (Parent != null)
            {
                Parent.OnSizeChanged += UpdateTarget;
            }

            UpdateTarget();
        }

        [ContextMenu("Update Target")]
        protected void UpdateTarget()
        {
            // Does nothing until both widgets are assigned.
            if (Target == null || Parent == null)
            {
                return;
            }

            Target.SetDimensions(SwapHeightAndWidth ? Parent.height : Parent.width,
                SwapHeightAndWidth ? Parent.width : Parent.height);
        }
    }
}
