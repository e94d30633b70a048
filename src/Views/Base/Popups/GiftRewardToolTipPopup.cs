/*
 * Shows a timed quest-reward tooltip below a target widget. TryOpen stores the lifetime, widget,
 * offset and camera offset in static fields, shared by all instances, and then opens the popup, so
 * Start reads the values from the latest call. Start sizes and places the container. Update counts
 * down the lifetime, and both timeout and any press close the popup through the context.
 */
#region using

using System;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;
using UnityEngine;

using Math = System.Math;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>GiftRewardToolTipPopup</c>.
	/// </summary>
	public class GiftRewardToolTipPopup : Popup<GiftRewardToolTipPopupContext>
	{
		public int MinWidth = 400;
		public UIWidget Container;
		public UIWidget Arrow;

		#region Static

		private static float _lifeTime;
		private static UIWidget _widget;
		private static int _offset;
		private static Vector3 _cameraOffset;

		/// <inheritdoc />
		public override PopupType Type
		{
			get { return PopupType.GiftRewardToolTipPopup; }
		}

		public static void TryOpen(float lifeTime, UIWidget widget, int offset, QuestState state, Vector2 cameraOffset)
		{
			_lifeTime = lifeTime;
			_widget = widget;
			_offset = offset;
			_cameraOffset = cameraOffset;

			AppViewModel.Popups.Open(PopupType.GiftRewardToolTipPopup,
				new GiftRewardToolTipPopupContext.State
				{
					Quest = state
				});
		}

		public static void TryClose()
		{
			AppViewModel.Popups.Close(PopupType.GiftRewardToolTipPopup);
		}

		#endregion

		#region Unity

		public void Start()
		{
			if (Container == null)
				return;

			// The width covers the widget plus the offset on both sides. For example, an offset of
			// -30 and a widget width of 200 give 260, which is then raised to MinWidth, 400 by
			// default.
			var width = Math.Abs(_offset) * 2 + _widget.width;
			if (width < MinWidth)
				width = MinWidth;
			Container.width = width;

			var height = (Math.Abs(_widget.worldCorners[1].y - _widget.worldCorners[0].y) / 2);
			var pos = _widget.transform.position + _cameraOffset;
			pos.x = 0;
			pos.y -= height;
			Container.transform.position = pos;

			if (Arrow != null)
				Arrow.transform.localPosition = new Vector3(_offset, 0);
		}

		public void Update()
		{
			_lifeTime -= Time.deltaTime;
			if (_lifeTime <= 0)
				Context.OnClose();
		}

		public void OnPress(bool isPressed)
		{
			if (isPressed)
				Context.OnClose();
		}

		#endregion
	}
}
