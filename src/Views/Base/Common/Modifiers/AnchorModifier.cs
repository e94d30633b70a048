/*
 * Keeps an anchored NGUI widget's size between Min and Max by moving the absolute offsets of its
 * anchors, on start, on enable or every frame as AnchorUpdate selects. Start records the original
 * offsets, then CheckMode downgrades modes for sides with no anchor target. Out of bounds, the
 * chosen sides move by the shortfall or excess. Back in bounds after a size change, the original
 * offsets return. Each pass ends by resetting and updating the anchors.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Modifiers
{
	public class AnchorModifier : MonoBehaviour
	{
		public Vector2 Min;
		public Vector2 Max;

		public VerticalResizing VResizing;
		public HorizontalResizing HResizing;

		/// <summary>
		/// Reuses NGUI's enum only to choose when this component recomputes.
		/// </summary>
		public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

		/// <summary>
		/// Baseline offsets captured in Start, restored when the size is back within limits.
		/// </summary>
		private int _left, _right, _top, _bottom;
		private UIWidget _widget;

		/// <summary>
		/// Only width and height are used, to spot size changes between passes; both start at zero.
		/// </summary>
		private Rect _lastFixedRect;

		public enum VerticalResizing
		{
			None,
			Both,
			Top,
			Bottom
		}

		public enum HorizontalResizing
		{
			None,
			Both,
			Left,
			Right
		}

		protected void Start()
		{
			_widget = GetComponent<UIWidget>();

			if (!_widget)
				return;

			_left = _widget.leftAnchor.absolute;
			_right = _widget.rightAnchor.absolute;
			_top = _widget.topAnchor.absolute;
			_bottom = _widget.bottomAnchor.absolute;

			// Must run before the first reset so sides without a target are never moved.
			CheckMode();

			if (AnchorUpdate == UIRect.AnchorUpdate.OnStart)
				ResetAnchors();
		}

		protected void Update()
		{
			if (AnchorUpdate == UIRect.AnchorUpdate.OnUpdate)
				ResetAnchors();
		}

		protected void OnEnable()
		{
			// On first activation OnEnable runs before Start while _widget is still null, so this
			// acts only on later re-enables.
			if (AnchorUpdate == UIRect.AnchorUpdate.OnEnable)
				ResetAnchors();
		}

		[ContextMenu("Reset both")]
		protected void ResetAnchors()
		{
			if (!_widget)
				return;

			CalculateVertical();
			CalculateHorizontal();
		}

		[ContextMenu("Reset horizontal")]
		private void CalculateHorizontal()
		{
			// Example: Min.x 300, width 260 and Both give delta 40, so left moves -20 and right
			// +20. The cast applies before the division, so an odd delta of 41 moves each side
			// only 20.
			if (_widget.width < Min.x)
			{
				var delta = Min.x - _widget.width;

				switch (HResizing)
				{
					case HorizontalResizing.None:
						break;
					case HorizontalResizing.Both:
						_widget.leftAnchor.absolute -= (int) delta/2;
						_widget.rightAnchor.absolute += (int) delta/2;
						break;
					case HorizontalResizing.Left:
						_widget.leftAnchor.absolute -= (int) delta;
						break;
					case HorizontalResizing.Right:
						_widget.rightAnchor.absolute += (int) delta;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else if (_widget.width > Max.x)
			{
				var delta = _widget.width - Max.x;

				switch (HResizing)
				{
					case HorizontalResizing.None:
						break;
					case HorizontalResizing.Both:
						_widget.leftAnchor.absolute += (int) delta/2;
						_widget.rightAnchor.absolute -= (int) delta/2;
						break;
					case HorizontalResizing.Left:
						_widget.leftAnchor.absolute += (int) delta;
						break;
					case HorizontalResizing.Right:
						_widget.rightAnchor.absolute -= (int) delta;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else if (_lastFixedRect.width != _widget.width)
			{
				switch (HResizing)
				{
					case HorizontalResizing.None:
						break;
					case HorizontalResizing.Both:
						_widget.leftAnchor.absolute = _left;
						_widget.rightAnchor.absolute = _right;
						break;
					case HorizontalResizing.Left:
						_widget.leftAnchor.absolute = _left;
						break;
					case HorizontalResizing.Right:
						_widget.rightAnchor.absolute = _right;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			// Recorded so that the original offsets are restored only after a change, not every
			// frame.
			_lastFixedRect.width = _widget.width;

			// Resetting then updating applies the new offsets immediately.
			_widget.ResetAnchors();
			_widget.UpdateAnchors();
		}

		[ContextMenu("Reset vertical")]
		private void CalculateVertical()
		{
			// NGUI's y axis points up, so growing raises top and lowers bottom. Example: Min.y
			// 200, height 150 and Top move the top offset +50.
			if (_widget.height < Min.y)
			{
				var delta = Min.y - _widget.height;

				switch (VResizing)
				{
					case VerticalResizing.None:
						break;
					case VerticalResizing.Both:
						_widget.topAnchor.absolute += (int) delta/2;
						_widget.bottomAnchor.absolute -= (int) delta/2;
						break;
					case VerticalResizing.Top:
						_widget.topAnchor.absolute += (int) delta;
						break;
					case VerticalResizing.Bottom:
						_widget.bottomAnchor.absolute -= (int) delta;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else if (_widget.height > Max.y)
			{
				var delta = _widget.height - Max.y;

				switch (VResizing)
				{
					case VerticalResizing.None:
						break;
					case VerticalResizing.Both:
						_widget.topAnchor.absolute -= (int) delta/2;
						_widget.bottomAnchor.absolute += (int) delta/2;
						break;
					case VerticalResizing.Top:
						_widget.topAnchor.absolute -= (int) delta;
						break;
					case VerticalResizing.Bottom:
						_widget.bottomAnchor.absolute += (int) delta;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else if (_lastFixedRect.height != _widget.height)
			{
				switch (VResizing)
				{
					case VerticalResizing.None:
						break;
					case VerticalResizing.Both:
						_widget.topAnchor.absolute = _top;
						_widget.bottomAnchor.absolute = _bottom;
						break;
					case VerticalResizing.Top:
						_widget.topAnchor.absolute = _top;
						break;
					case VerticalResizing.Bottom:
						_widget.bottomAnchor.absolute = _bottom;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			// Vertical runs before horizontal and writes only the height of the rect, so horizontal
			// still sees its own width change.
			_lastFixedRect.height = _widget.height;

			// Applies the vertical offsets before CalculateHorizontal runs.
			_widget.ResetAnchors();
			_widget.UpdateAnchors();
		}

		[ContextMenu("Check mode")]
		private void CheckMode()
		{
			if (_widget.topAnchor.target == null)
				switch (VResizing)
				{
					case VerticalResizing.Both:
						VResizing = _widget.bottomAnchor.target == null ? VerticalResizing.None : VerticalResizing.Bottom;
						break;
					case VerticalResizing.Top:
						VResizing = VerticalResizing.None;
						break;
					case VerticalResizing.None:
					case VerticalResizing.Bottom:
						break;
					default:
						// Values outside the declared enum members throw.
						throw new ArgumentOutOfRangeException();
				}


			if (_widget.bottomAnchor.target == null)
				switch (VResizing)
				{
					case VerticalResizing.Both:
						VResizing = _widget.topAnchor.target == null ? VerticalResizing.None : VerticalResizing.Top;
						break;
					case VerticalResizing.Bottom:
						VResizing = VerticalResizing.None;
						break;
					case VerticalResizing.None:
					case VerticalResizing.Top:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

			if (_widget.leftAnchor.target == null)
				switch (HResizing)
				{
					case HorizontalResizing.Both:
						HResizing = _widget.rightAnchor.target == null ? HorizontalResizing.None : HorizontalResizing.Right;
						break;
					case HorizontalResizing.Left:
						HResizing = HorizontalResizing.None;
						break;
					case HorizontalResizing.None:
					case HorizontalResizing.Right:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}


			if (_widget.rightAnchor.target == null)
				switch (HResizing)
				{
					case HorizontalResizing.Both:
						HResizing = _widget.leftAnchor.target == null ? HorizontalResizing.None : HorizontalResizing.Left;
						break;
					case HorizontalResizing.Right:
						HResizing = HorizontalResizing.None;
						break;
					case HorizontalResizing.None:
					case HorizontalResizing.Left:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
		}
	}
}
