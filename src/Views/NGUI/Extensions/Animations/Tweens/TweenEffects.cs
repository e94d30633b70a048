/*
 * Tweens RenderImage brightness, saturation and contrast together with the global Time.timeScale,
 * each as a linear blend of its from and to values. EffectsController fills in these fields before
 * enabling the component.
 */
using Assets.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Tweens
{
    public class TweenEffects : UITweener
    {
        public RenderImage RenderImage;

        public bool Enable = true;
        public bool EnableColorEffects = true;

        [Range(0.0f, 1.5f)]
        public float fromBrightness = 1.0f;
        [Range(0.0f, 1.5f)]
        public float toBrightness = 1.0f;

        [Range(0.0f, 2.0f)]
        public float fromSaturation = 1.0f;
        [Range(0.0f, 2.0f)]
        public float toSaturation = 1.0f;

        [Range(0.0f, 3.0f)]
        public float fromContrast = 1.0f;
        [Range(0.0f, 3.0f)]
        public float toContrast = 1.0f;

        [Range(0.0f, 3.0f)]
        public float fromTimescale = 1.0f;
        [Range(0.0f, 3.0f)]
        public float toTimescale = 1.0f;

        override protected void OnUpdate(float factor, bool isFinished)
        {
            // The colour values are skipped when there is no RenderImage, but the time scale is
            // set either way.
            if (RenderImage)
            {
                RenderImage.brightnessAmount = Mathf.Lerp(this.fromBrightness, this.toBrightness, factor);
                RenderImage.saturationAmount = Mathf.Lerp(this.fromSaturation, this.toSaturation, factor);
                RenderImage.contrastAmount = Mathf.Lerp(this.fromContrast, this.toContrast, factor);
            }

            // From 1 to 0.5, a factor of 0.5 gives 0.75, and this value applies to the whole game.
            Time.timeScale = Mathf.Lerp(this.fromTimescale, this.toTimescale, factor);
        }
    }
}
