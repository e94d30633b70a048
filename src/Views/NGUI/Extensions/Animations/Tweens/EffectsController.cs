/*
 * Runs a timed slow-motion and colour-grading transition by filling in a TweenEffects tweener and
 * enabling it. EffectsEnable tweens from the current time scale and the current RenderImage
 * brightness, saturation and contrast to the configured targets. EffectsDisable tweens from
 * wherever they are back to 1. Both also notify PlaySoundTimelineAction, and both return early
 * when Enable is off or no tweener is assigned. A static Instance points at the controller that
 * woke most recently.
 */
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Animations.TimelineActions;
using System;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Animations.Tweens
{
    public class EffectsController : MonoBehaviour
    {
        public const float NormalTimescale = 1.0f;

        public RenderImage RenderImage;
        public TweenEffects EffectsTweener;

        public bool Enable = true;
        public bool EnableColorEffects = true;

        [Range(0.0f, 1.0f)]
        public float SlowTimescale = 0.5f;

        [Range(0.0f, 1.5f)]
        public float BrightnessAmount = 1.0f;

        [Range(0.0f, 2.0f)]
        public float SaturationAmount = 1.0f;

        [Range(0.0f, 3.0f)]
        public float ContrastAmount = 1.0f;

        [Range(0.0f, 3.0f)]
        public float TweenDuration = 0.15f;

        static public EffectsController Instance
        {
            get;
            private set;
        }

        private EffectsController()
        {
        }

        private void Awake()
        {
            // Set in Awake, so the most recently awakened live controller becomes Instance.
            Instance = this;
        }

        public bool IsActive
        {
            // True when the time scale differs from 1 by at least 1e-7; SlowMotionEnabled runs the
            // same test with a 1e-10 tolerance and needs no instance.
            get { return Mathf.Abs(Time.timeScale - 1.0f) >= 1e-07f; }
        }

        public static bool SlowMotionEnabled
        {
            get { return Math.Abs(UnityEngine.Time.timeScale - EffectsController.NormalTimescale) > 1e-10f; }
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
        public void EffectsEnable(float timeScale = 0.0f)
        {
            // A time scale of zero, or close to it, is replaced by SlowTimescale, so this method
            // cannot tween to a full pause.
            if (Math.Abs(timeScale) < 1e-06f)
                timeScale = SlowTimescale;
            if (!Enable || !EffectsTweener)
            {
                return;
            }

            // Without a RenderImage the tweener's colour fields keep their previous values, and
            // only the time scale is set.
            if (RenderImage)
            {
                EffectsTweener.RenderImage = RenderImage;
                EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
                EffectsTweener.fromSaturation = RenderImage.saturationAmount;
                EffectsTweener.fromContrast = RenderImage.contrastAmount;

                EffectsTweener.toBrightness = BrightnessAmount;
                EffectsTweener.toSaturation = SaturationAmount;
                EffectsTweener.toContrast = ContrastAmount;
            }

            // Starting from the live time scale lets a new transition begin partway through an
            // earlier one, for example from 0.7 toward 0.5.
            EffectsTweener.fromTimescale = Time.timeScale;
            EffectsTweener.toTimescale = timeScale;

            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;

            // The tweener runs with the fields set above once it is enabled.
            EffectsTweener.enabled = true;

            PlaySoundTimelineAction.EnableSlowMotion(timeScale);
        }

        [ContextMenu("DisableEffects")]
        public void EffectsDisable()
        {
            if (!Enable || !EffectsTweener)
            {
                return;
            }

            if (RenderImage)
            {
                EffectsTweener.RenderImage = RenderImage;
                EffectsTweener.fromBrightness = RenderImage.brightnessAmount;
                EffectsTweener.fromSaturation = RenderImage.saturationAmount;
                EffectsTweener.fromContrast = RenderImage.contrastAmount;

                // Disabling sends all three effects back to 1, the same value as their defaults.
                EffectsTweener.toBrightness = 1.0f;
                EffectsTweener.toSaturation = 1.0f;
                EffectsTweener.toContrast = 1.0f;
            }

            EffectsTweener.fromTimescale = Time.timeScale;
            EffectsTweener.toTimescale = EffectsController.NormalTimescale;
            EffectsTweener.duration = TweenDuration;
            EffectsTweener.Enable = Enable;
            EffectsTweener.EnableColorEffects = EnableColorEffects;

            EffectsTweener.enabled = true;

            PlaySoundTimelineAction.DisableSlowMotion();
        }
    }

}
