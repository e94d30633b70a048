/*
 * Moves TargetRectToDrag's local position by the frame delta of a single touch, so the rect
 * follows one finger. Awake throws when no rect is assigned.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Buttons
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
      // No touch, or two or more touches, leaves the rect in place.
      if (Input.touchCount != 1)
      {
        return;
      }

      Vector2 currentTouchDelta;
      var currentTouch = Input.touches[0];
      currentTouchDelta = currentTouch.deltaPosition;
      // A stationary finger leaves the rect in place.
      if (currentTouchDelta == Vector2.zero)
      {
        return;
      }

      var newPosition = TargetRectToDrag.transform.localPosition;

      // The rect follows the finger whether or not a TargetView is set.
      TargetRectToDrag.transform.localPosition = newPosition + new Vector3(currentTouchDelta.x, currentTouchDelta.y, 0);
    }
  }
}
