/*
 * For each initialized item, finds a SwipeDragHandler or adds one if missing, then copies every
 * setting of this helper onto it. All items end up sharing the same controller, camera, scroll
 * view, sound and widget references. SearchSwipeControllerInParent is not read here.
 */
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Sound;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.Views.NGUI.Extensions.Swipe;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Initialization
{
	public class SwipeDragHandlerInitializationHelper : ItemPostInitHandler
	{
		public bool LongPressDisabled;

		public float LongPressDelay = 1;

		public PlaySound SoundClipScript;

		public UIWidget Widget;

		public DragCamera DragCamera;

		public UIDragScrollView DragScrollView;

		public bool EnableItemDrag;

		public bool MoveDragCameraAlways;

		public SwipeController SwipeController;

		public bool SearchSwipeControllerInParent;

		protected override void InitItem(GameObject go)
		{
			SwipeDragHandler swipeHandler = go.GetComponent<SwipeDragHandler>();

			// Comparing with false uses Unity's object-to-bool conversion, so a destroyed handler
			// also counts as missing.
			if (swipeHandler == false)
			{
				swipeHandler = go.AddComponent<SwipeDragHandler>();
			}

			swipeHandler.SwipeController = SwipeController;
			swipeHandler.DragCamera = DragCamera;
			swipeHandler.DragScrollView = DragScrollView;
			swipeHandler.EnableItemDrag = EnableItemDrag;
			swipeHandler.MoveDragCameraAlways = MoveDragCameraAlways;
			swipeHandler.LongPressDelay = LongPressDelay;
			swipeHandler.LongPressDisabled = LongPressDisabled;
			swipeHandler.SoundClipScript = SoundClipScript;
		    swipeHandler.Widget = Widget;
		}
	}
}
