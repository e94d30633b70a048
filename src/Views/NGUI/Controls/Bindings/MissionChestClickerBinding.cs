/*
 * Anchors CurrentWidget to the nearest UIScrollView among the object's parents each time the
 * object is enabled, then refreshes the anchors at once. The scroll view is found on the first
 * enable and cached until the object is destroyed.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Биндинг, который позволят выполнять нажатие на сундук при анимации перелета навстречу
    /// </summary>
    public class MissionChestClickerBinding : MonoBehaviour
    {
        public UIWidget CurrentWidget;

        private UIScrollView _anchorsTarget;

        protected void OnEnable()
        {
            if (CurrentWidget == null)
            {
                return;
            }

            // FindInParents runs only when nothing is cached; later enables reuse the same scroll
            // view.
            if (_anchorsTarget == null)
            {
                _anchorsTarget = NGUITools.FindInParents<UIScrollView>(gameObject);
                CurrentWidget.SetAnchor(_anchorsTarget.gameObject);
            }
            else
            {
                CurrentWidget.SetAnchor(_anchorsTarget.gameObject);
            }
            // Recomputes the anchored rectangle right away, so the widget is placed correctly on
            // the frame it appears.
            CurrentWidget.UpdateAnchors();
        }

        protected void OnDestroy()
        {
            _anchorsTarget = null;
        }
    }
}
