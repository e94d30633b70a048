/*
 * Forwards drag and press notifications from DragHandler to a SwipeController before the base
 * handling runs. When no controller is assigned and SearchSwipeControllerInParent is set, Start
 * takes one from a parent. Without a controller, only the base handling runs.
 */
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Swipe {
    public class SwipeDragHandler : DragHandler {
        public SwipeController SwipeController;
        public bool SearchSwipeControllerInParent;

        protected virtual void Start() {
            if (SearchSwipeControllerInParent && SwipeController == null)
                SwipeController = GetComponentInParent<SwipeController>();
        }

        protected override void NotifyDragged(Vector2 delta) {
            if (SwipeController != null) {
                SwipeController.OnDrag(delta);
            }
            base.NotifyDragged(delta);
        }

        protected override void NotifyPressed(bool isPressed) {
            if (SwipeController != null) {
                SwipeController.OnPress(isPressed);
            }
            base.NotifyPressed(isPressed);
        }
    }
}
