/*
 * Moves TargetRectToDrag by each frame's single-finger touch movement, adding the screen-pixel
 * delta straight to its local position; Awake throws if no target is assigned.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
    public class RectTouchDragger : MonoBehaviour
    {
        public UIPanel TargetView;
        public UIRect TargetRectToDrag;

        protected void Awake()
        {
            if (TargetRectToDrag == null)
            {
                throw new ArgumentException("Cannot init ScrollSprite: TargetRectToDrag is missing.");
            }
        }

        protected void Update()
        {
            // With two or more fingers, or none, the rect is left untouched.
            if (Input.touchCount != 1)
                return;

            var drag = Input.touches[0].deltaPosition;

            if (drag == Vector2.zero) //No difference, don't touch
                return;

            var pos = TargetRectToDrag.transform.localPosition;
            // Applies the drag whether or not a TargetView is set.
            TargetRectToDrag.transform.localPosition = pos + new Vector3(drag.x, drag.y, 0f);
        }
    }
}
