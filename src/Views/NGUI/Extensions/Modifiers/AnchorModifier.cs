/*
 * Keeps a NGUI widget's anchored width and height between Min and Max by moving the absolute
 * anchor offsets on the sides that the resizing modes allow. Start records the original offsets,
 * and CheckMode drops modes for sides that have no anchor target. ResetAnchors then corrects
 * height and width at the moment AnchorUpdate selects. When a size is back in range and differs
 * from the one recorded on the previous pass, the original offsets are restored for the allowed
 * sides. After each axis the widget re-applies its anchors.
 */
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Modifiers
{
    public class AnchorModifier : MonoBehaviour
    {
        /// <summary>
        /// Which anchor offsets may move to correct the height: both, only the top, or only the
        /// bottom.
        /// </summary>
        public enum VerticalResizing
        {
            None, Both, Top, Bottom
        }
        /// <summary>
        /// Which anchor offsets may move to correct the width: both, only the left, or only the
        /// right.
        /// </summary>
        public enum HorizontalResizing
        {
            None, Both, Left, Right
        }

        /// <summary>
        /// Selects whether Start, Update or OnEnable runs the correction.
        /// </summary>
        public UIRect.AnchorUpdate AnchorUpdate = UIRect.AnchorUpdate.OnUpdate;
        /// <summary>
        /// Smallest allowed width (x) and height (y).
        /// </summary>
        public Vector2 Min;
        /// <summary>
        /// Largest allowed width (x) and height (y).
        /// </summary>
        public Vector2 Max;
        public VerticalResizing VResizing;
        public HorizontalResizing HResizing;

        /// <summary>
        /// Absolute anchor offsets captured at Start, restored when the size returns to range.
        /// </summary>
        private int _left;
        private int _right;
        private int _top;
        private int _bottom;

        private UIWidget _widget;

        /// <summary>
        /// Width and height read on the previous pass, so originals are restored once after each
        /// change; both start at 0.
        /// </summary>
        private Rect _lastFixedRect;

        /// <summary>
        /// Without a UIWidget the component does nothing, since every later ResetAnchors call
        /// returns at once.
        /// </summary>
        protected void Start()
        {
            _widget = GetComponent<UIWidget>();
            if (!_widget)
                return;

            _left = _widget.leftAnchor.absolute;
            _right = _widget.rightAnchor.absolute;
            _top = _widget.topAnchor.absolute;
            _bottom = _widget.bottomAnchor.absolute;

            CheckMode();

            if (AnchorUpdate == UIRect.AnchorUpdate.OnStart)
                ResetAnchors();
        }

        protected void Update()
        {
            if (AnchorUpdate == UIRect.AnchorUpdate.OnUpdate)
                ResetAnchors();
        }

        /// <summary>
        /// Unity calls OnEnable before Start, so _widget is still unset on the first enable and
        /// nothing happens; later re-enables apply the correction.
        /// </summary>
        protected void OnEnable()
        {
            if (AnchorUpdate == UIRect.AnchorUpdate.OnEnable)
                ResetAnchors();
        }

        /// <summary>
        /// Vertical runs first, then horizontal, and each axis re-applies the widget's anchors on
        /// its own.
        /// </summary>
        [ContextMenu("Reset both")]
        protected void ResetAnchors()
        {
            if (!_widget)
                return;
            CalculateVertical();
            CalculateHorizontal();           
        }

        /// <summary>
        /// Moves the width to the nearest bound through the allowed offsets: the left offset goes
        /// negative to widen and the right offset goes positive.
        /// </summary>
        [ContextMenu("Reset horizontal")]
        void CalculateHorizontal()
        {
            if (_widget.width < Min.x)
            {
                var delta = Min.x - _widget.width;
                switch (HResizing)
                {
                    case HorizontalResizing.None:
                        break;
                    case HorizontalResizing.Both:
                        // The cast binds before the division, so odd deltas lose a unit: a delta
                        // of 7 moves each side by 3 and grows the width by 6.
                        _widget.leftAnchor.absolute = _widget.leftAnchor.absolute - (int) delta/2;
                        _widget.rightAnchor.absolute = _widget.rightAnchor.absolute + (int) delta/2;
                        break;
                    case HorizontalResizing.Left:
                        _widget.leftAnchor.absolute = _widget.leftAnchor.absolute - (int) delta;
                        break;
                    case HorizontalResizing.Right:
                        _widget.rightAnchor.absolute = _widget.rightAnchor.absolute + (int) delta;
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
                        _widget.leftAnchor.absolute = _widget.leftAnchor.absolute + (int) delta/2;
                        _widget.rightAnchor.absolute = _widget.rightAnchor.absolute - (int) delta/2;
                        break;
                    case HorizontalResizing.Left:
                        _widget.leftAnchor.absolute = _widget.leftAnchor.absolute + (int) delta;
                        break;
                    case HorizontalResizing.Right:
                        _widget.rightAnchor.absolute = _widget.rightAnchor.absolute - (int) delta;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // In range, originals are restored only when the width changed since the last
                // pass. The record starts at 0, so the first in-range pass with a nonzero width
                // also restores.
                if (_lastFixedRect.width != _widget.width)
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
            }
            // The stored rect is shared with CalculateVertical, and each method records and checks
            // only its own axis, so a width change is still seen here.
            _lastFixedRect.width = _widget.width;
            _widget.ResetAnchors();
            _widget.UpdateAnchors();
        }

        /// <summary>
        /// Same scheme as the width, with y pointing up: to grow, the top offset rises and the
        /// bottom offset falls.
        /// </summary>
        [ContextMenu("Reset vertical")]
        void CalculateVertical()
        {
            if (_widget.height < Min.y)
            {
                var delta = Min.y - _widget.height;
                switch (VResizing)
                {
                    case VerticalResizing.None:
                        break;
                    case VerticalResizing.Both:
                        _widget.topAnchor.absolute = _widget.topAnchor.absolute + (int) delta/2;
                        _widget.bottomAnchor.absolute = _widget.bottomAnchor.absolute - (int) delta/2;
                        break;
                    case VerticalResizing.Top:
                        _widget.topAnchor.absolute = _widget.topAnchor.absolute + (int) delta;
                        break;
                    case VerticalResizing.Bottom:
                        _widget.bottomAnchor.absolute = _widget.bottomAnchor.absolute - (int) delta;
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
                        _widget.topAnchor.absolute = _widget.topAnchor.absolute - (int) delta/2;
                        _widget.bottomAnchor.absolute = _widget.bottomAnchor.absolute + (int) delta/2;
                        break;
                    case VerticalResizing.Top:
                        _widget.topAnchor.absolute = _widget.topAnchor.absolute - (int) delta;
                        break;
                    case VerticalResizing.Bottom:
                        _widget.bottomAnchor.absolute = _widget.bottomAnchor.absolute + (int) delta;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                if (_lastFixedRect.height != _widget.height)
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
            }
            // Recorded before the widget re-applies its anchors, so it holds the height read
            // during this pass.
            _lastFixedRect.height = _widget.height;
            _widget.ResetAnchors();
            _widget.UpdateAnchors();
        }

        /// <summary>
        /// Reduces each resizing mode to sides that have an anchor target. Both falls back to the
        /// other side, or to None if that side has no target either, and a single-side mode without
        /// its target becomes None. Example: Both with neither a top nor a bottom target ends as
        /// None in the first check.
        /// </summary>
        [ContextMenu("Check mode")]
        void CheckMode()
        {
            if (_widget.topAnchor.target == null)
            {
                switch (VResizing)
                {
                    case VerticalResizing.Both:
                        VResizing =  _widget.bottomAnchor.target == null ? VerticalResizing.None : VerticalResizing.Bottom;
                        break;
                    case VerticalResizing.Top:
                        VResizing = VerticalResizing.None;
                        break;
                    case VerticalResizing.None:
                    case VerticalResizing.Bottom:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (_widget.bottomAnchor.target == null)
            {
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
            }

            if (_widget.leftAnchor.target == null)
            {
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
            }

            if (_widget.rightAnchor.target == null)
            {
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
}
