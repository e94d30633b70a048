/*
 * Keeps this object's UIWidget sized from other widgets. Height follows WidgetVertical and width
 * follows WidgetHorizontal, each minus Offset and never below Min. AnchorUpdate picks whether this
 * runs once at Start, at each enable, or every frame. Top and Bottom, like Left and Right, shift
 * the transform by the full size change in opposite directions, while Both leaves it in place.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Modifiers {
	public class SizeModifier : MonoBehaviour {
        private UIWidget _widget;

		public enum VerticalResizing {
			None,
			Both,
			Top,
			Bottom,
		}   
		
		public enum HorizontalResizing {
			None,
			Both,
			Left,
			Right,
		}

        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;
		public UIWidget WidgetVertical;
		public UIWidget WidgetHorizontal;
		public Vector2 Min;
		public Vector2 Max;
		public Vector2 Offset;
		public VerticalResizing VResizing;
		public HorizontalResizing HResizing;

		protected void Start() {
            _widget = GetComponent<UIWidget>();
            // Start caches the widget, so an OnStart resize happens after the lookup.
            if (AnchorUpdate == UIRect.AnchorUpdate.OnStart) ResetWidget();
        }

		protected void Update() {
            if (AnchorUpdate == UIRect.AnchorUpdate.OnUpdate) ResetWidget();
		}

	    protected void OnEnable() {
            // OnEnable runs before Start, so the widget is fetched here too; otherwise an OnEnable
            // resize would find no widget and return.
            if (!_widget) _widget = GetComponent<UIWidget>();
            if (AnchorUpdate == UIRect.AnchorUpdate.OnEnable) ResetWidget();
	    }

		[ContextMenu("Reset")]
		protected void ResetWidget() {
            // Nothing happens without a widget, without any source widget, or with both axes set
            // to None.
            if (!_widget || !WidgetHorizontal && !WidgetVertical || 
                VResizing == VerticalResizing.None && HResizing == HorizontalResizing.None) return;

            if (WidgetVertical && VResizing != VerticalResizing.None) {
                var oldValue = _widget.height;
                // Example: source height 500 with Offset.y 40 gives 460; a source of 320 gives
                // 280, which is below Min.y 300, so the height becomes 300.
                var newValue = WidgetVertical.height - Offset.y;
                _widget.height = (int)(newValue >= Min.y ? newValue : Min.y);
                switch (VResizing) {
                    case VerticalResizing.None:
                    case VerticalResizing.Both:
                        break;
                    case VerticalResizing.Top:
                        // Example: old height 460 and new height 300 differ by 160, so Top raises
                        // y by 160 and Bottom lowers it by 160.
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x, _widget.transform.localPosition.y + (oldValue - _widget.height));
                        break;
                    case VerticalResizing.Bottom:
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x, _widget.transform.localPosition.y - (oldValue - _widget.height));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            } 
            if (WidgetHorizontal && HResizing != HorizontalResizing.None) {
                var oldValue = _widget.width;
                var newValue = WidgetHorizontal.width - Offset.x;
                // Same clamp as the vertical case with the comparison reversed; a width at or
                // above Min.x passes through unchanged.
                _widget.width = (int)(newValue < Min.x ? Min.x : newValue);
                switch (HResizing) {
                    case HorizontalResizing.None:
                    case HorizontalResizing.Both:
                        break;
                    case HorizontalResizing.Left:
                        // Left adds the width change to x and Right subtracts it.
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x + (oldValue - _widget.width), _widget.transform.localPosition.y);
                        break;
                    case HorizontalResizing.Right:
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x - (oldValue - _widget.width), _widget.transform.localPosition.y);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
		}        
	}
}
