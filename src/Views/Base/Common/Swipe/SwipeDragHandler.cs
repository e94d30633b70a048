/*
 * Passes a drag handler's drag and press notifications to a SwipeController before the base
 * handling runs. If SearchSwipeControllerInParent is set and no controller is assigned, Start
 * looks one up among the parents; with no controller, only the base handling happens.
 */
using Assets.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Views.Base.Common.Swipe
{
    public class SwipeDragHandler : DragHandler
    {
        public SwipeController SwipeController;
        public bool SearchSwipeControllerInParent;

        protected virtual void Start()
        {
            if (SearchSwipeControllerInParent && SwipeController == null)
            {
                SwipeController = GetComponentInParent<SwipeController>();
            }
        }

        protected override void NotifyDragged(Vector2 delta)
        {
            if (SwipeController != null)
            {
                SwipeController.OnDrag(delta);
            }
            base.NotifyDragged(delta);
        }

        protected override void NotifyPressed(bool isPressed)
        {
            if (SwipeController != null)
            {
                SwipeController.OnPress(isPressed);
            }
            base.NotifyPressed(isPressed);
        }       
    }
}
