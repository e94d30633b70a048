/*
 * Mirrors a slider according to a bound flag. True fills right to left and pivots the container on
 * its right edge; false fills left to right from the left edge. The thumb sprite is flipped and
 * re-pivoted to match, InvertThumbFlip reverses only the thumb, and the slider is then forced to
 * redraw.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI
{
    [System.Serializable]
    [AddComponentMenu("Braredex/Binding/Slider Direction Binding")]
    public class SliderDirectionBinding : NguiBooleanBinding
    {
        public bool InvertThumbFlip;
        public UIWidget Container;
        public UISprite Thumb;
        public UISlider UiSlider;

        protected override void OnAwake()
        {
            base.OnAwake();
            // A slider set in the inspector takes precedence over the one on this object.
            if (UiSlider == null)
            {
                UiSlider = gameObject.GetComponent<UISlider>();
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (UiSlider == null) return;

            UiSlider.fillDirection = newValue ? UIProgressBar.FillDirection.RightToLeft : UIProgressBar.FillDirection.LeftToRight;

            if (Thumb != null)
            {
                // Changing the pivot moves the widget, so the position is saved and restored to
                // keep the thumb in place.
                var cachedPosition = Thumb.transform.localPosition;
                var flip = InvertThumbFlip ? !newValue : newValue;
                Thumb.flip = flip ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
                Thumb.pivot = flip ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
                Thumb.transform.localPosition = cachedPosition;
            }

            if (Container != null)
            {
                Container.pivot = newValue ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
            }

            UiSlider.ForceUpdate();
        }
    }
}
