/*
 * Extends PressHandler to pass press and drag deltas on to a DragCamera and a UIDragScrollView
 * while the component is enabled and active. With item dragging enabled, a drag raises the Draged
 * event instead. The camera and scroll view then move only when MoveDragCameraAlways is set.
 */
using System;
using Assets.Views.NGUI.Extensions.Cameras;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Buttons
{
	public class DragHandler : PressHandler, IDragHandler, IPressHandler
	{
		public DragCamera DragCamera;
		public UIDragScrollView DragScrollView;
		public bool EnableItemDrag;
		public bool MoveDragCameraAlways;
		public event Action<Vector2> Draged;
		public bool DragEnabled
		{
			get { return EnableItemDrag;}
			set { EnableItemDrag = value; }
		}

		protected override void OnDrag(Vector2 delta)
		{
			base.OnDrag(delta);
			if (EnableItemDrag)
			{
				if (Draged != null)
					Draged(delta);
				else
					Debug.Log("Item drag was enabled, but no event listeners...",gameObject);

				// Without MoveDragCameraAlways, an item drag consumes the delta and the camera
				// stays still.
				if (MoveDragCameraAlways == false)
					return;
			}

			if(enabled && gameObject.activeInHierarchy)
				NotifyDragged(delta);
		}
		protected override void OnPress(bool isPressed)
		{
			base.OnPress(isPressed);
			if (enabled && gameObject.activeInHierarchy)
				NotifyPressed(isPressed);
		}

		protected virtual void NotifyPressed(bool isPressed)
		{
			if (DragCamera != null)
			{
				DragCamera.Press(isPressed);
			}
			if (DragScrollView != null)
			{
				DragScrollView.OnPress(isPressed);
			}
		}
		protected virtual void NotifyDragged(Vector2 delta)
		{
			if (DragCamera != null)
			{
				DragCamera.Drag(delta);
			}
			if (DragScrollView != null)
			{
				DragScrollView.OnDrag(delta);
			}
		}
	}
}
