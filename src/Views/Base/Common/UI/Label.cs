/*
 * Extends UILabel so its size can be capped: it grows freely until MaxWidth, then keeps that width
 * and wraps onto more lines, and past MaxHeight it keeps that height and shrinks its content. The
 * caps come from MaxSizeWidget's size when one is set, otherwise from the stored values.
 * ProcessText switches mOverflow between modes around two base passes, and _currText records the
 * text the last cap was applied to.
 */
using System;
using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    [AddComponentMenu("Braredex/Label Extended")]
    public class Label : UILabel
    {
        [HideInInspector]
        [SerializeField] 
        private int _maxWidth;

        [SerializeField]
        [HideInInspector]
        private UIWidget _maxSizeWidget;

        [HideInInspector]
        [SerializeField] 
        private bool _resctrictHorizontalSize;

        [HideInInspector]
        [SerializeField] 
        private int _maxHeight;

        [HideInInspector]
        [SerializeField] 
        private bool _resctrictVerticalSize;

        private string _currText;

        /// <summary>
        /// While MaxSizeWidget is set, its size wins and the setter only changes the stored value.
        /// </summary>
        public int MaxWidth
        {
            get
            {
                if (MaxSizeWidget == null)
                {
                    return _maxWidth;
                }

                return (int) MaxSizeWidget.localSize.x;
            }
            set
            {
                if (_maxWidth == value)
                {
                    return;
                }

                _maxWidth = value;
                MarkAsChanged();         
            }
        }

        public int MaxHeight
        {
            get
            {
                if (MaxSizeWidget == null)
                {
                    return _maxHeight;
                }

                return (int) MaxSizeWidget.localSize.y;
            }
            set
            {
                if (_maxHeight == value)
                {
                    return;
                }

                _maxHeight = value;
                MarkAsChanged();
            }
        }        

        public UIWidget MaxSizeWidget
        {
            get { return _maxSizeWidget; }
            set { _maxSizeWidget = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (_resctrictHorizontalSize || _resctrictVerticalSize)
            {
                if (MaxSizeWidget != null)
                {
                    // A resize of the limit widget re-runs text processing.
                    MaxSizeWidget.OnSizeChanged += ProcessText;
                }
                mOverflow = Overflow.ResizeFreely;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (_resctrictHorizontalSize || _resctrictVerticalSize)
            {
                if (MaxSizeWidget != null)
                {
                    MaxSizeWidget.OnSizeChanged -= ProcessText;
                }
            }
        }

        protected override void ProcessText(bool legacyMode, bool full)
        {
            // Back from wrapping: once the wrapped width drops below MaxWidth, the label resizes
            // freely again.
            if (_resctrictHorizontalSize && width < MaxWidth && mOverflow == Overflow.ResizeHeight)
            {
                _currText = text;
                SetDimensions(width, (int) localSize.y);
                mOverflow = Overflow.ResizeFreely;
            }

            // Example: with MaxWidth 200, a text that grows the label to 260 wide fixes the width
            // at 200 and switches to ResizeHeight, so the base pass wraps it. The same text isn't
            // capped twice.
            if (_resctrictHorizontalSize && width > MaxWidth && MaxWidth > minWidth && _currText != text)
            {
                _currText = text;
                SetDimensions(MaxWidth, (int) localSize.y);
                mOverflow = Overflow.ResizeHeight;
            }

            base.ProcessText(legacyMode, full);

            // A height under two font sizes means a single line, so free resizing returns.
            if (_resctrictHorizontalSize && height < fontSize*2 && overflowMethod != Overflow.ResizeFreely)
            {
                mOverflow = Overflow.ResizeFreely;
            }

            // Example: with MaxHeight 100, a wrapped height of 140 fixes the height at 100, and
            // ShrinkContent makes the second pass scale the text down.
            if (_resctrictVerticalSize && height > MaxHeight && _currText != text)
            {
                _currText = text;
                SetDimensions((int) localSize.x, MaxHeight);
                mOverflow = Overflow.ShrinkContent;
            }

            base.ProcessText(legacyMode, full);

            // A scale of 1 means no shrinking was needed, so height resizing returns.
            if (_resctrictVerticalSize && Math.Abs(mScale - 1.0f) <= Double.Epsilon && overflowMethod != Overflow.ResizeHeight)
            {
                mOverflow = Overflow.ResizeHeight;
            }
        }        
    }
}
