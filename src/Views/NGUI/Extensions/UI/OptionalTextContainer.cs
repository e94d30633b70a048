/*
 * Lays out a text widget followed by a list of optional widgets in a row or a column inside the
 * host UIWidget, shrinking the text and turning on its ellipsis when all of it would not fit.
 * OnEnable subscribes Process to size changes of the text and of each optional widget, and
 * OnDisable removes those handlers; each settings field also names Process as its edited callback.
 * Process measures along the layout axis, sets the text size and overflow mode, and then
 * Reposition places the text at the leading edge with each optional widget after it, separated by
 * Gap.
 */
using System;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc.Attributes;
using Assets.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.UI
{
	[RequireComponent(typeof(UIWidget))]
	[ExecuteInEditMode]
	public class OptionalTextContainer : MonoBehaviour
	{
		public enum ControlLayoutType
		{
			Vertical,
			Horizontal
		}

		[ObservableProperty(EditedCallbackName = "Process")]
		public ControlLayoutType LayoutType;

		[ObservableProperty(EditedCallbackName = "Process")]
		public UIText LimitedText;

		[ObservableProperty(EditedCallbackName = "Process")]
		public List<UIWidget> Optional;

		[ObservableProperty(EditedCallbackName = "Process")]
		public int Gap;

		private UIWidget _widget;

		public UIWidget Widget => _widget ?? (_widget = GetComponent<UIWidget>());

		public void OnEnable()
		{
			// Enabling without LimitedText throws, while OnDisable just skips the unsubscribing.
			if (LimitedText == null)
			{
				throw new NullReferenceException("LimitedContainer == null");
			}
			LimitedText.OnSizeChanged += Process;
			if (Optional != null)
			{
				foreach (UIWidget item in Optional)
				{
					item.OnSizeChanged += Process;
				}
			}
		}

		public void OnDisable()
		{
			if (!(LimitedText == null))
			{
				LimitedText.OnSizeChanged -= Process;
				if (Optional != null)
				{
					foreach (UIWidget item in Optional)
					{
						item.OnSizeChanged -= Process;
					}
				}
			}
		}

		private void Process()
		{
			if (!(LimitedText == null))
			{
				int textSize = (LayoutType == ControlLayoutType.Horizontal) ? LimitedText.width : LimitedText.height;
				// With no Optional list nothing is measured, resized or moved.
				if (Optional != null)
				{
					int optionalSize = 0;
					foreach (UIWidget item in Optional)
					{
						// Gap is added after every optional widget, the last one included: two
						// widgets 40 and 60 wide with Gap 10 give 120.
						optionalSize += ((LayoutType != ControlLayoutType.Horizontal) ? item.height : item.width) + Gap;
					}
					UIText.Overflow overflowMethod;
					bool isEllipsis;
					int available = (LayoutType == ControlLayoutType.Horizontal) ? Widget.width : Widget.height;
					// Example: a host 300 wide, text 220 and optional 120 give 340 > 300, so the
					// text width becomes 180 and its content is clamped with an ellipsis;
					// otherwise the text resizes freely to its content.
					if (textSize + optionalSize > available)
					{
						if (LayoutType == ControlLayoutType.Horizontal)
						{
							LimitedText.width = Widget.width - optionalSize;
						}
						else
						{
							LimitedText.height = Widget.height - optionalSize;
						}
						overflowMethod = UIText.Overflow.ClampContent;
						isEllipsis = true;
					}
					else
					{
						overflowMethod = UIText.Overflow.ResizeFreely;
						isEllipsis = false;
					}
					// The text size is already adjusted when the children are placed; the overflow
					// mode and ellipsis are set after that.
					Reposition();
					LimitedText.overflowMethod = overflowMethod;
					LimitedText.IsEllipsis = isEllipsis;
				}
			}
		}

		private void Reposition()
		{
			if (LayoutType == ControlLayoutType.Horizontal)
			{
				HorizontalReposition();
			}
			else
			{
				VerticalReposition();
			}
		}

		private void HorizontalReposition()
		{
			Vector2 pivotOffset = NGUIMath.GetPivotOffset(Widget.pivot);
			if (!(LimitedText == null))
			{
				// The row starts at the host's left edge as given by its pivot: width 300 with a
				// centre pivot gives -150. Positions are floored to whole units and y is 0.
				float x = (0f - Widget.width) * pivotOffset.x;
				LimitedText.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(0f));
				if (Optional != null)
				{
					// Each next widget starts after the previous width plus Gap; this path sets
					// positions without taking each child's own pivot into account, unlike the
					// vertical path.
					x += (float)LimitedText.width + Gap;
					foreach (UIWidget item in Optional)
					{
						item.transform.localPosition = new Vector3(Mathf.Floor(x), Mathf.Floor(0f));
						x += (float)item.width + Gap;
					}
				}
			}
		}

		private void VerticalReposition()
		{
			Vector2 pivotOffset = NGUIMath.GetPivotOffset(Widget.pivot);
			if (!(LimitedText == null))
			{
				// The column starts at the top edge as given by the host pivot: height 200 with a
				// centre pivot gives 100.
				float y = Widget.height * pivotOffset.y;
				Vector2 textPivotOffset = NGUIMath.GetPivotOffset(LimitedText.pivot);
				Vector2 textSize = LimitedText.localSize;
				// The child is placed so that the point at the host's pivot fraction of its width
				// sits at the host origin; with a centred host, a child 100 wide spans -50 to 50
				// whatever its own pivot.
				float textX = textSize.x * textPivotOffset.x - textSize.x * pivotOffset.x;
				float textY = (0f - textSize.y) * textPivotOffset.y + y;
				LimitedText.transform.localPosition = new Vector3(Mathf.Floor(textX), Mathf.Floor(textY));
				if (Optional != null)
				{
					// Each next widget goes below the previous one by its height plus Gap.
					y -= (float)LimitedText.height + Gap;
					foreach (UIWidget item in Optional)
					{
						Vector2 itemPivotOffset = NGUIMath.GetPivotOffset(item.pivot);
						Vector2 itemSize = item.localSize;
						float itemX = itemSize.x * itemPivotOffset.x - itemSize.x * pivotOffset.x;
						float itemY = (0f - itemSize.y) * itemPivotOffset.y + y;
						item.transform.localPosition = new Vector3(Mathf.Floor(itemX), Mathf.Floor(itemY));
						y -= (float)item.height + Gap;
					}
				}
			}
		}
	}
}
