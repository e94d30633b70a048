/*
 * Moves a chat view by the on-screen keyboard height that AndroidKeyboardInput reports, listening
 * only while enabled. Each report snaps any running spring, stops camera drag, converts pixels to
 * UIRoot units and subtracts OffsetContainer's height. Transform then moves by that amount, and
 * the input is locked while the keyboard shows.
 */
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.VirtualInput;
using System.Collections.Generic;
using UnityEngine;
using AndroidKeyboardInput = Assets.Views.NGUI.Extensions.UI.AndroidKeyboardInput;

namespace Assets.Views.Base.Common.Modifiers
{
	public class ChatHeightModifier : MonoBehaviour
	{
		public AndroidKeyboardInput Input;
		public UIInput UiInput;

		public UIWidget OffsetContainer;
		public List<GameObject> IosColliderDummies;
		public Transform Transform;
		public SpringPosition Spring;
		public DraggableCamera DraggableCamera;

		public void OnEnable()
		{
			if (Input)
				Input.OnKeyboardSizeChanged += OnSizeChange;
		}

		public void OnDisable()
		{
			if (Input)
				Input.OnKeyboardSizeChanged -= OnSizeChange;
		}

		private void OnSizeChange(int height)
		{
			if (Spring && Spring.enabled)
			{
				// Jumps to the spring's target y, so the shift starts from the settled position
				// and not mid-animation.
				Transform.localPosition = new Vector3(Transform.localPosition.x, Spring.target.y, Transform.localPosition.z);
				Spring.enabled = false;
			}
			if (DraggableCamera)
				DraggableCamera.StopDragByConstrain();

			var root = ScreenManager.FindUiRoot();
			var activeHeight = root.activeHeight;
			// Example: activeHeight 720 on a 1440-pixel screen turns a 600-pixel keyboard into 300
			// units.
			height = (int) (activeHeight / NGUITools.screenSize.y * height);
			// A zero height or a locked input skips the move, but the spring and drag steps above
			// have already run.
			if (!Input || height == 0 || Input.Locked)
				return;
			var keyboardIsShown = Input.IsShow;
			// While Locked stays set, later reports return early.
			if (keyboardIsShown)
				Input.Locked = true;
			var heightOffset = OffsetContainer ? OffsetContainer.height : 0;
			height -= heightOffset;

			// Shown subtracts the adjusted height from y, and hidden adds it. Example: 300 minus a
			// 50-unit container gives 250.
			var delta = keyboardIsShown ? height : -height;
			var originalPosition = Transform.localPosition;
			Transform.localPosition = new Vector3(originalPosition.x, originalPosition.y - delta, originalPosition.z);
		}
	}
}
