/*
 * Holds two NGUI anchor bindings. WidgetAnchorBinding reacts to a bound boolean: it points one
 * chosen anchor of Widget at TargetObject and sets that anchor's absolute offset to Offset1 or
 * Offset2. AnchorOffsetBinding writes a bound number straight into the absolute offset of the
 * right or left anchor of the UIWidget on the same object.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.Base.Common.Bindings.Geometry;
using Assets.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.Geometry
{
	[Serializable]
	[AddComponentMenu("Braredex/Binding/Widget Bottom Anchor Binding")]
	public class WidgetAnchorBinding : BooleanBinding
	{
		public enum AnchorType
		{
			TopAnchor,
			BottomAnchor,
			LeftAnchor,
			RightAnchor
		}

		public enum Side
		{
			Top = 1,
			Bottom,
			Center
		}

		public int Offset1;
		public int Offset2;
		public GameObject TargetObject;
		public UIWidget Widget;
		public AnchorType Anchor;
		public Side AnchorSide = Side.Bottom;

		protected override void OnAwake()
		{
			base.OnAwake();

			// Falls back to the UIWidget on the same object when none is assigned in the
			// inspector.
			if (Widget == null)
				Widget = gameObject.GetComponent<UIWidget>();
		}

		protected override void ApplyNewValue(bool newValue)
		{
			// Does nothing until both a widget and a target exist, so the anchor is left as it
			// was.
			if (Widget == null || TargetObject == null) 
				return;

			SetAnchor(newValue);
		}

		private void SetSide(UIRect.AnchorPoint anchorPoint)
		{
			switch (AnchorSide)
			{
				case Side.Bottom:
					anchorPoint.SetToNearest(0f, 0f, 1f);
					break;
				case Side.Center:
					anchorPoint.SetToNearest(0f, 1f, 0f);
					break;
				case Side.Top:
					anchorPoint.SetToNearest(1f, 0f, 0f);
					break;
				default:
					break;
			}
		}

		private void SetAnchor(bool newValue)
		{
			// The bottom anchor is the default, and it is kept for any Anchor value not listed
			// below.
			var anchorPoint = Widget.bottomAnchor;

			switch (Anchor)
			{
				case AnchorType.TopAnchor:
					anchorPoint = Widget.topAnchor;
					break;
				case AnchorType.BottomAnchor:
					anchorPoint = Widget.bottomAnchor;
					break;
				case AnchorType.LeftAnchor:
					anchorPoint = Widget.leftAnchor;
					break;
				case AnchorType.RightAnchor:
					anchorPoint = Widget.rightAnchor;
					break;
				default:
					break;
			}

			anchorPoint.target = TargetObject.transform;
			// With Offset1 = 10 and Offset2 = -5, true gives an offset of 10 and false gives -5.
			anchorPoint.absolute = newValue ? Offset1 : Offset2;
			// Recomputes the widget's rectangle from the anchor values just written.
			Widget.UpdateAnchors();
		}

		private void UpdateWidgetAnchors(UIWidget currWidget)
		{
			var childrens = currWidget.GetComponentsInChildren<UIWidget>();
			if (childrens == null) return;
			foreach (var children in childrens)
				children.UpdateAnchors();
		}
	}

	[Serializable]
	[AddComponentMenu("Braredex/Binding/Anchor Offset Binding")]
	public class AnchorOffsetBinding : NumericBinding
	{
		public enum Target
		{
			RightAnchor,
			LeftAnchor
		}

		public Target TargetType;

		protected override void ApplyNewValue(double newValue)
		{
			// The cast truncates toward zero, so 3.7 becomes 3 and -2.9 becomes -2.
			var value = (int)newValue;
			var widget = transform.GetComponent<UIWidget>();

			switch (TargetType)
			{
				case Target.RightAnchor:
					widget.rightAnchor.absolute = value;
					break;
				case Target.LeftAnchor:
					widget.leftAnchor.absolute = value;
					break;
				default:
					break;
			}
		}
	}
}
