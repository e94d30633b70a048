/*
 * Reacts to a bound boolean by pointing all four anchors of this object's UIWidget at
 * TargetObject. It then adjusts the bottom anchor according to side and sets its absolute offset
 * to Offset1 or Offset2. Finally it refreshes anchors on the widget and on every widget below it.
 * The widget is cached once in OnAwake.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.Geometry
{
	[Serializable]
	[AddComponentMenu("Braredex/Binding/Widget Bottom Anchor Binding")]
	public class WidgetBottomAnchorBinding : BooleanBinding
	{
		public enum Side
		{
			Top = 1,
			Bottom,
			Center
		}

		public int Offset1;
		public int Offset2;
		private UIWidget _uiWidget;
		public GameObject TargetObject;
		public Side side = Side.Top;

		protected override void OnAwake()
		{
			base.OnAwake();
			_uiWidget = gameObject.GetComponent<UIWidget>();
		}

		protected override void ApplyNewValue(bool newValue)
		{
			// Returns without change when there is no UIWidget on this object or no target
			// assigned.
			if (_uiWidget == null || TargetObject == null) return;
			_uiWidget.topAnchor.target = TargetObject.transform;
			_uiWidget.leftAnchor.target = TargetObject.transform;
			_uiWidget.rightAnchor.target = TargetObject.transform;
			_uiWidget.bottomAnchor.target = TargetObject.transform;
			SetSide();

			// This runs after SetSide, so the offset written here is the one that stands.
			_uiWidget.bottomAnchor.absolute = newValue ? Offset1 : Offset2;

			// Anchors are reset before updating so that the new targets and offsets take effect.
			_uiWidget.ResetAnchors();
			_uiWidget.UpdateAnchors();
			UpdateWidgetAnchors(_uiWidget);
		}

		private void SetSide()
		{
			switch (side)
			{
				case Side.Top:
					_uiWidget.bottomAnchor.SetToNearest(0f, 0f, 1f);
					break;
				case Side.Center:
					_uiWidget.bottomAnchor.SetToNearest(0f, 1f, 0f);
					break;
				case Side.Bottom:
					_uiWidget.bottomAnchor.SetToNearest(1f, 0f, 0f);
					break;
				default:
					break;
			}
		}

		private void UpdateWidgetAnchors(UIWidget currWidget)
		{
			// GetComponentsInChildren includes the widget itself, so it is updated again together
			// with its descendants.
			var childrens = currWidget.GetComponentsInChildren<UIWidget>();
			if (childrens == null) return;
			foreach (var children in childrens)
				children.UpdateAnchors();
		}
	}
}
