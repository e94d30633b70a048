/*
 * Turns slow motion and its screen colour changes on and off. It does this by configuring a
 * TweenEffects component to interpolate Time.timeScale and the RenderImage brightness, saturation
 * and contrast from their current values. Battle units reach it through the static Instance.
 * Enabling tweens toward SlowTimescale or a given scale and toward the configured colour amounts;
 * disabling tweens back to normal time and to amounts of 1. Each call also passes the change on to
 * PlaySoundTimelineAction.
 */
using Assets.Views.Base.Common.Animations.TimelineActions;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations
{
    /// <summary>
    /// Controls slow motion and colour grading by driving a single TweenEffects. The last instance
    /// awakened becomes Instance.
    /// </summary>
    public class EffectsController : MonoBehaviour
    {
        /// <summary>
        /// The normal Time.timeScale, used as the target when slow motion ends.
        /// </summary>
        public const float NormalTimescale = 1f;
        public RenderImage RenderImage;
        public TweenEffects EffectsTweener;
        /// <summary>
        /// When false, both EffectsEnable and EffectsDisable return without changing anything.
        /// </summary>
        public bool Enable = true;
        public bool EnableColorEffects = true;
        /// <summary>
        /// Used whenever a requested time scale is zero, for example by the parameterless
        /// EnableSlowMotion.
        /// </summary>
        [Range(0, 1)]
        public float SlowTimescale = 0.5f;
        [Range(0, 1.5f)]
        public float BrightnessAmount = 1;
        [Range(0, 2)]
        public float SaturationAmount = 1;
        [Range(0f, 3)]
        public float ContrastAmount = 1f;
        [Range(0, 3)]
        public float TweenDuration = 0.15f;

        /// <summary>
        /// This is true while the time scale differs from normal, as SlowMotionEnabled is.
        /// </summary>
        public bool IsActive
        {
            get { return Mathf.Abs(Time.timeScale - 1.0f) >= 0.0000001f; }
        }

        /// <summary>
        /// A static counterpart of IsActive that reads Time.timeScale directly, so it needs no
        /// instance. Its tolerance is 1E-10 rather than 1E-7.
        /// </summary>
        public static bool SlowMotionEnabled
        {
            get { return System.Math.Abs(Time.timeScale - NormalTimescale)>1E-10f; }
        }

        public static EffectsController Instance { get; private set; }

        /// <summary>
        /// Instance is set in Awake, so it is assigned only when the live component is
        /// initialised in a loaded scene.
        /// </summary>
        private EffectsController()
        {
        }

        private void Awake()
        {
            Instance = this;
        }

        public void EnableSlowMotion()
        {
            EnableSlowMotion(SlowTimescale);
        }

        public void EnableSlowMotion(float timeScale)
        {
            EffectsEnable(timeScale);
        }

        public void DisableSlowMotion()
        {
            EffectsDisable();
        }

        [ContextMenu("TweenEffects")]
        public void EffectsEnable(float timeScale = 0)
        {
            // Any time scale within 1E-06 of zero is replaced by SlowTimescale. With the defaults,
            // a request of 0 becomes 0.5.
            if (System.Math.Abs(timeScale) < 1E-06f)
            {
                timeScale = SlowTimescale;
            }

            if (!Enable)
                return;
            if (!EffectsTweener)
                return;
            // Colour targets are set only when RenderImage is assigned. Otherwise the tweener
            // keeps the RenderImage and colour values it already had, and only the time scale
            // changes.
            if (RenderImage)
            {
                EffectsTweener.RenderImage = RenderImage;
                // Starting from the current amounts lets a new tween take over from one that is
                // still running without a jump.
                EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
                EffectsTweener.fromSaturation = RenderImage.saturationAmount;
                EffectsTweener.fromContrast = RenderImage.contrastAmount;
                EffectsTweener.toBrightness = BrightnessAmount;
                EffectsTweener.toSaturation = SaturationAmount;
                EffectsTweener.toContrast = ContrastAmount;
            }
            // For example, with the defaults the time scale goes from 1 to 0.5 over 0.15 seconds
            // of tween duration.
            EffectsTweener.fromTimescale = Time.timeScale;
            EffectsTweener.toTimescale = timeScale;
            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;
            EffectsTweener.enabled = true;
            PlaySoundTimelineAction.EnableSlowMotion(timeScale);
        }

        [ContextMenu("DisableEffects")]
        public void EffectsDisable()
        {
            if (!Enable)
                return;
            if (!EffectsTweener)
                return;
            if (RenderImage)
            {
                EffectsTweener.RenderImage = RenderImage;
                EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
                EffectsTweener.fromSaturation = RenderImage.saturationAmount;
                EffectsTweener.fromContrast = RenderImage.contrastAmount;
                // Disabling returns every colour amount to 1 and time to NormalTimescale, whatever
                // values were used when enabling.
                EffectsTweener.toBrightness = 1f;
                EffectsTweener.toSaturation = 1f;
                EffectsTweener.toContrast = 1f;
            }
            EffectsTweener.fromTimescale = Time.timeScale;
            EffectsTweener.toTimescale = NormalTimescale;
            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;
            EffectsTweener.enabled = true;
            PlaySoundTimelineAction.DisableSlowMotion();
        }
    }
}
