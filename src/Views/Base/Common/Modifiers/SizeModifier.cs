/*
 * Sizes the UIWidget on this GameObject from other widgets: its height follows WidgetVertical's
 * height and its width follows WidgetHorizontal's width. Each is reduced by Offset and raised to
 * at least Min. After a resize, the Top, Bottom, Left and Right modes shift the widget's local
 * position by the size change, while Both only resizes. AnchorUpdate picks whether this happens
 * once in Start, on each OnEnable or every frame in Update. ResetWidget does all the work and
 * needs the widget reference found in Start or OnEnable.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.Modifiers
{
    public class SizeModifier : MonoBehaviour
    {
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

        /// <summary>
        /// Each reference widget drives one axis. Leaving one empty skips that axis, and leaving
        /// both empty makes ResetWidget do nothing.
        /// </summary>
        public UIWidget WidgetVertical;
        public UIWidget WidgetHorizontal;

        public Vector2 Min;
        public Vector2 Max;
        /// <summary>
        /// Per axis, Offset is subtracted from the reference size and Min is the smallest size
        /// allowed: x applies to width, y to height.
        /// </summary>
        public Vector2 Offset;

        public VerticalResizing VResizing;
        public HorizontalResizing HResizing;
        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;

        private UIWidget _widget;

        protected void Start()
        {
             // Must be assigned before any reset, since ResetWidget bails out while _widget is
             // null. OnEnable runs before Start, so it looks the widget up itself.
             _widget = GetComponent<UIWidget>(); 
            if (AnchorUpdate == UIRect.AnchorUpdate.OnStart)
            {
                ResetWidget();
            }
        }

        protected void Update()
        {
            if (AnchorUpdate == UIRect.AnchorUpdate.OnUpdate)
            {
                ResetWidget();
            }
        }

        protected void OnEnable()
        {
            if (!_widget) _widget = GetComponent<UIWidget>();
            if (AnchorUpdate == UIRect.AnchorUpdate.OnEnable)
            {
                ResetWidget();
            }
        }

        [ContextMenu("Reset")]
        protected void ResetWidget()
        {
            // Returns early when the own widget is missing, no reference widget is set, or both
            // resizing modes are None.
            if (_widget == null ||  (WidgetHorizontal == null && WidgetVertical == null) 
                ||  VResizing == VerticalResizing.None && HResizing == HorizontalResizing.None)
            {
                return;
            }
            if (WidgetVertical && VResizing != VerticalResizing.None)
            {
                int oldHeight = _widget.height;
                float vertical = WidgetVertical.height;
                float verticalResult = vertical - Offset.y;
                // Example: a reference height of 300, Offset.y 20 and Min.y 100 give 280. A
                // reference height of 90 gives 70, which is below the floor, so the result is 100.
                // The int cast drops any fraction.
                _widget.height = (int)(verticalResult < Min.y ? Min.y : verticalResult);

                switch (VResizing)
                {
                    case VerticalResizing.None:
                        break;
                    case VerticalResizing.Both:
                        break;
                    // The shift is the old height minus the new height: growing from 280 to 300
                    // lowers y by 20, and shrinking raises it by the same amount.
                    case VerticalResizing.Top:
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x,
                            _widget.transform.localPosition.y + (oldHeight - _widget.height));
                        break;
                    // Moves the other way from Top, so a 20 unit growth raises y by 20.
                    case VerticalResizing.Bottom:
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x,
                            _widget.transform.localPosition.y - (oldHeight - _widget.height));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            if (WidgetHorizontal && HResizing != HorizontalResizing.None)
            {
                int oldWidth = _widget.width;
                float horizontal = WidgetHorizontal.width;
                float horizontalResult = horizontal - Offset.x;
                _widget.width = (int)(horizontalResult < Min.x ? Min.x : horizontalResult);

                switch (HResizing)
                {
                    case HorizontalResizing.None:
                        break;
                    case HorizontalResizing.Both:
                        break;
                    // Same rule on x: Left adds the old width minus the new width, and Right
                    // subtracts it.
                    case HorizontalResizing.Left:
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x
                            + (oldWidth - _widget.width), _widget.transform.localPosition.y);
                        break;
                    case HorizontalResizing.Right:
                        _widget.transform.localPosition = new Vector3(_widget.transform.localPosition.x
                            - (oldWidth - _widget.width), _widget.transform.localPosition.y);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
