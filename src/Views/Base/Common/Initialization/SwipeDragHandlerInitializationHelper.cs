/*
 * Gives every item reported by the post-init provider a SwipeDragHandler. It copies this helper's
 * swipe, drag camera, scroll view, long-press, sound and widget settings onto it. Existing
 * handlers are reused, so these values overwrite whatever the prefab carried. This happens each
 * time the item is reported, including the replay of existing items on enable.
 */
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.Swipe;
using Assets.Views.Base.Sound;

using UnityEngine;

namespace Assets.Views.Base.Common.Initialization
{
    public class SwipeDragHandlerInitializationHelper : ItemPostInitHandler
    {
        public bool LongPressDisabled;
        public PlaySound SoundClipScript;
        public float LongPressDelay = 1f;

        public UIWidget Widget;

        public DragCamera DragCamera;

        public UIDragScrollView DragScrollView;

        public bool EnableItemDrag;

        public bool MoveDragCameraAlways;

        public SwipeController SwipeController;

        public bool SearchSwipeControllerInParent;

        protected override void InitItem(GameObject go)
        {
            var swipeDrag = go.GetComponent<SwipeDragHandler>();
            if (!swipeDrag)
            {
                swipeDrag = go.AddComponent<SwipeDragHandler>();
            }

            // All items share the same SwipeController, DragCamera and scroll view references.
            swipeDrag.SwipeController = this.SwipeController;
            swipeDrag.DragCamera = this.DragCamera;
            swipeDrag.DragScrollView = this.DragScrollView;
            swipeDrag.EnableItemDrag = this.EnableItemDrag;
            swipeDrag.MoveDragCameraAlways = this.MoveDragCameraAlways;
            swipeDrag.LongPressDelay = this.LongPressDelay;
            swipeDrag.LongPressDisabled = this.LongPressDisabled;
            swipeDrag.SoundClipScript = this.SoundClipScript;
            swipeDrag.Widget = this.Widget;
        }
    }
}
