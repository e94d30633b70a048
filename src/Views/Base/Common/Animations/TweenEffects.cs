/*
 * A UITweener that, for each tween factor, linearly interpolates the RenderImage brightness,
 * saturation and contrast and the global Time.timeScale between their from and to values.
 * EffectsController fills these fields before enabling it.
 */
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    public class TweenEffects : UITweener
    {
        public RenderImage RenderImage;
        public bool Enable = true;
        public bool EnableColorEffects = true;
        [Range(0, 1.5f)]
        public float fromBrightness = 1f;
        [Range(0, 1.5f)]
        public float toBrightness = 1f;
        [Range(0, 2f)]
        public float fromSaturation = 1f;
        [Range(0, 2f)]
        public float toSaturation = 1f;
        [Range(0, 3)]
        public float fromContrast = 1f;
        [Range(0, 3f)]
        public float toContrast = 1f;
        [Range(0f, 3f)]
        public float fromTimescale = EffectsController.NormalTimescale;
        [Range(0f, 3f)]
        public float toTimescale = EffectsController.NormalTimescale;

        protected override void OnUpdate(float factor, bool isFinished)
        {
            // Without a RenderImage only the time scale is animated.
            if (RenderImage)
            {
                RenderImage.brightnessAmount = Mathf.Lerp(fromBrightness,
                                                          toBrightness,
                                                          factor);
                RenderImage.saturationAmount = Mathf.Lerp(fromSaturation,
                                                          toSaturation,
                                                          factor);
                RenderImage.contrastAmount = Mathf.Lerp(fromContrast, toContrast, factor);
            }
            // Time.timeScale is global, so this changes the speed of the whole game. For example,
            // at factor 0.5 between 1 and 0.5 it gives 0.75.
            Time.timeScale = Mathf.Lerp(fromTimescale,
                                        toTimescale,
                                        factor);
        }
    }
}
