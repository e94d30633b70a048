/*
 * UITweener that moves one exposed AudioMixer parameter linearly from From to To. With
 * FromCurrent, From is read from the mixer on Play and OnEnable, so a tween continues from the
 * live value. Without a mixer or a parameter name, updates, Play and OnEnable stop before doing
 * anything. Begin always starts from the mixer's current value, and it jumps straight to the end
 * value when the duration is zero or less.
 */
using Assets.Dependencies.Logging;
using UnityEngine;
using UnityEngine.Audio;
using ILog = Assets.Dependencies.Logging.ILog;
using MethodInfo = System.Reflection.MethodInfo;

namespace Assets.Views.Base.Sound
{
    public class TweenMixer : UITweener
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public AudioMixer Mixer;
        public string ExposedParameter;
        public float From;
        public float To = -80;
        public bool FromCurrent;

        protected override void OnUpdate(float factor, bool isFinished)
        {
            if (!Mixer || string.IsNullOrEmpty(ExposedParameter))
            {
                return;
            }

            float deltaRange = To - From;
            // Linear interpolation: with From -80, To 0 and factor 0.25 the value is -60.
            Mixer.SetFloat(ExposedParameter, factor*deltaRange + From);
        }

        public override void Play(bool forward)
        {
            if(!Mixer)
            {
                Log.Warn("Warning! No AudioMixer for tween");
                return;
            }

            if(string.IsNullOrEmpty(ExposedParameter))
            {
                return;
            }

            if (FromCurrent)
            {
                Mixer.GetFloat(ExposedParameter, out From);
            }

            base.Play(forward);
        }

        protected override void OnEnable()
        {
            // Returning here skips base.OnEnable, so the tweener's own enable handling does not
            // run.
            if (!Mixer)
            {
                Log.Warn("Warning! No AudioMixer for tween");
                return;
            }

            if (string.IsNullOrEmpty(ExposedParameter))
            {
                return;
            }

            if (FromCurrent)
            {
                Mixer.GetFloat(ExposedParameter, out From);
            }

            base.OnEnable();
        }

        public static TweenMixer Begin(GameObject go, AudioMixer mixer, string paramName, float duration, float value)
        {
            TweenMixer comp = Begin<TweenMixer>(go, duration, null);
            comp.Mixer = mixer;
            comp.ExposedParameter = paramName;

            float nativValue;
            // Reads the current value regardless of FromCurrent.
            mixer.GetFloat(paramName, out nativValue);
            comp.From = nativValue;
            comp.To = value;

            if (duration <= 0f)
            {
                // A zero or negative duration applies the end value immediately and disables the
                // tween.
                comp.Sample(1f, true);
                comp.enabled = false;
            }

            return comp;
        }
    }
}
