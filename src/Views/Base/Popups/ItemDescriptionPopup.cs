/*
 * Shows a text description beside a target widget for a limited time. OpenItemDescriptionPopup
 * stores the request in the static Item, which every instance reads, and opens the popup through
 * AppViewModel.ErrorAlerts. Start checks IsAvailable and then either lays the popup out or logs an
 * error and closes it. Preparation sizes the container as a share of this widget's width, keeps it
 * inside the screen edges and places it above or below the target. Update counts down
 * Item.LifeTime, a press closes the popup, and OnDestroy clears Item and the cached position.
 */
#region using

using System;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Navigation;
using Assets.Views.Base.Common;
using Assets.Views.NGUI.Controls;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

using Vector3 = UnityEngine.Vector3;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ItemDescriptionPopup</c>.
	/// </summary>
	[RequireComponent(typeof (UIWidget))]
	public class ItemDescriptionPopup : Popup
	{
		public UIWidget Container;
		public UIText Label;
		public float PercentFromAppWidth;
		public int OffsetYDivider = 1;
		public int BorderPadding;

		protected static ItemSpecification Item;
		
		private Vector4? _worldPos;

		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ItemDescriptionPopup; } }

		protected Vector4 TargetWorldPosition
		{
			// Maps the target's world position plus CameraOffset into the target parent's local
			// space. It is computed on the first read and cached in _worldPos until OnDestroy
			// resets it.
			get { return (Vector4) (_worldPos ?? (_worldPos = (Vector4) Item.TargetWidget.transform.parent.worldToLocalMatrix.MultiplyPoint3x4(Item.TargetWidget.transform.position+Item.CameraOffset))); }
		}

		protected virtual bool IsAvailable
		{
			get
			{
				return Item != null && Item.TargetWidget != null && Container != null && Label != null;
			}
		}
		
		public static void OpenItemDescriptionPopup(UIWidget widget, 
			string text, DescriptionPopupHelper.Alignes aligne, float lifeTime, Vector2 cameraOffset)
		{
			Item = new ItemSpecification
			{
				Aligne = aligne,
				LifeTime = lifeTime,
				TargetWidget = widget,
				Text = text,
				CameraOffset = cameraOffset,
			};

			AppViewModel.ErrorAlerts.Open(PopupType.ItemDescriptionPopup);
		}

		public static void TryClose()
		{
			AppViewModel.ErrorAlerts.Close(PopupType.ItemDescriptionPopup);
		}

		protected void Start()
		{
			if (IsAvailable)
				Preparation();
			else
			{
				Debug.LogError("not right call of ItemDescriptionPopup");
				Close();
			}
		}

		protected virtual void Preparation()
		{
			var globalWidgetWidth = GetComponent<UIWidget>().width;
			// PercentFromAppWidth is a fraction: a widget 1000 wide with 0.4 gives a container 400
			// wide.
			var widgetWidth = globalWidgetWidth*PercentFromAppWidth;
			Container.width = (int) widgetWidth;

			Label.text = Item.Text;

			var halfWidth = widgetWidth/2;
			float xPos, yPos;
			int targetOffsetY;
			float globalOffsetX;
			
			xPos = TargetWorldPosition.x;
			yPos = TargetWorldPosition.y;
			
			// With OffsetYDivider 1, the popup moves down by the full target height; with 2 it
			// moves by half.
			targetOffsetY = Item.TargetWidget ? Item.TargetWidget.height/OffsetYDivider : 0;
			globalOffsetX = globalWidgetWidth/2f - Math.Abs(xPos);
			
			// Pushes the container back inside when its half width plus padding exceeds the room
			// left to the edge. For example, width 1000, half width 200, padding 10 and xPos 350
			// leave 150 of room, so xPos becomes 500 - 200 - 10 = 290.
			if (halfWidth + BorderPadding > globalOffsetX)
			{
				if (xPos > 0)
					xPos = globalWidgetWidth/2f - halfWidth - BorderPadding;
				else
					xPos = -globalWidgetWidth/2f + halfWidth + BorderPadding;
			}
			Container.transform.localPosition = GetPosition(xPos, yPos - targetOffsetY);
		}
		
		protected virtual Vector3 GetPosition(float x, float y)
		{
			var targetOffset = NGUIMath.GetPivotOffset(Item.TargetWidget.pivot);
			var containerOffset = NGUIMath.GetPivotOffset(Container.pivot);
			switch (Item.Aligne)
			{
				case DescriptionPopupHelper.Alignes.Top:
					// Shifts y by the target's height times (1 - pivot y) plus the container's
					// height times its own (1 - pivot y): up for Top, down for Bottom. Any other
					// Alignes value leaves y as passed in.
					y += Item.TargetWidget.height * (1 - targetOffset.y) + Container.height * (1 - containerOffset.y);
					break;
				case DescriptionPopupHelper.Alignes.Bottom:
					y -= Item.TargetWidget.height * (1 - targetOffset.y) + Container.height * (1 - containerOffset.y);
					break;
			}
			return new Vector3(x, y);
		}
		
		protected void Update()
		{
			if (!IsAvailable)
				return;

			Item.LifeTime -= Time.deltaTime;
			if (Item.LifeTime <= 0)
				Close();
		}

		protected void OnPress(bool isPressed)
		{
			if (isPressed)
				Close();
		}

		protected override void OnDestroy()
		{
			// Clearing the static Item makes IsAvailable fail for any later instance until a new
			// OpenItemDescriptionPopup call sets it.
			Item = null;
			_worldPos = null;
			base.OnDestroy();
		}

		#region Inner classes

		public class ItemSpecification
		{
			public float LifeTime;
			public UIWidget TargetWidget;
			public string Text;
			public DescriptionPopupHelper.Alignes Aligne;
			public Vector3 CameraOffset;
		}

		#endregion

		private static void Close()
		{
			AppViewModel.ErrorAlerts.Close(PopupType.ItemDescriptionPopup);
		}
	}
}
