/*
 * Fades an AudioSource's volume between its starting volume, captured in Awake as Normal, and
 * Faded. FadeOut plays a TweenVolume forward and FadeIn plays it in reverse. The tween is created
 * disabled so it only runs when asked.
 */
using UnityEngine;

namespace Assets.Views.Base.Sound
{
    [RequireComponent(typeof(AudioSource))]
    public class SoundFadeTo : MonoBehaviour
    {
        [Range(0f, 1f)]
        [HideInInspector]
        public float Normal;
        [Range(0f, 1f)]
        public float Faded;
        public float Duration = 1f;

        protected TweenVolume Tween;
        protected AudioSource Source;

        protected void Awake()
        {
            Source = GetComponent<AudioSource>();
            Normal = Source.volume;

            Tween = gameObject.GetComponent<TweenVolume>();

            CheckComponent();

            Tween.from = Normal;
            Tween.to = Faded;
        }

        private void CheckComponent()
        {
            if (!Tween)
            {
                Tween = gameObject.AddComponent<TweenVolume>();
            }

            if (Tween)
            {
                // Disabled so the tweener does not run by itself. PlayForward and PlayReverse
                // enable it.
                Tween.enabled = false;
            }
        }

        public void FadeOut()
        {
            // Source is null until Awake has run.
            if (Source == null)
            {
                return;
            }

            CheckComponent();
            Tween.PlayForward();
        }

        public void FadeIn()
        {
            if (Source == null)
            {
                return;
            }

            CheckComponent();
            Tween.PlayReverse();
        }
    }
}
