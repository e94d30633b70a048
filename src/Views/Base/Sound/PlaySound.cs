/*
 * Plays a SoundAsset as a one-shot in response to press and click messages or to lifecycle steps.
 * Trigger selects which message plays it. Each hidden PlayOnAwake, PlayOnStart or PlayOnEnable
 * flag plays the sound unconditionally at its step. When that flag is off, the step plays only if
 * it matches PlayOn.
 */
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Sound
{
    /// <summary>
    /// SoundAsset player
    /// </summary>
    [AddComponentMenu("Braredex/Play Sound")]
    public class PlaySound : MonoBehaviour
    {
        /// <summary>
        /// Sound
        /// </summary>
        public AudioClip audioClip;

        /// <summary>
        /// Trigger event
        /// </summary>
        [EnumForInteger("ExecuteEvents")]
        public int Trigger = (int)ExecuteEvents.OnClick;

        /// <summary>
        /// AudioSource preset for SoundAsset
        /// </summary>
        [HideInInspector]
        public AudioSource AudioSource;

        /// <summary>
        /// Play and Stop use only this field, and both return when it is missing.
        /// </summary>
        public SoundAsset SoundAsset;

        [HideInInspector]
        public bool PlayOnAwake;
        [HideInInspector]
        public bool PlayOnStart;
        [HideInInspector]
        public bool PlayOnEnable;

        /// <summary>
        /// On event play/stop/start
        /// </summary>
        [EnumForInteger("LifecycleSteps")]
        public int PlayOn;

        private bool _isOver;

        /// <summary>
        /// SoundAsset volume
        /// </summary>
        [Range(0f, 1f)]
        public float volume = 1f;

        /// <summary>
        /// Don't use volume from SoundAsset asset
        /// </summary>
        public bool OverrideVolume;

        protected void OnPress(bool isPressed)
        {
            // A press maps to OnPressDown and a release maps to OnPressUp.
            OnEvent(!isPressed ? (int)ExecuteEvents.OnPressUp : (int)ExecuteEvents.OnPressDown);
        }

        protected void OnClick()
        {
            OnEvent((int)ExecuteEvents.OnClick);
        }

        protected void OnEvent(int eventIndex)
        {
            // A message plays the sound only when it matches Trigger.
            if (Trigger == eventIndex)
            {
                Play();
            }
        }

        protected void Start()
        {
            // The flag wins. PlayOn is consulted for Start only when the flag is off.
            if (PlayOnStart)
            {
                Play();
            }
            else
            {
                OnLifecycleStep((int)LifecycleSteps.Start);
            }
        }

        protected void Awake()
        {
            if (PlayOnAwake)
            {
                Play();
            }
            else
            {
                OnLifecycleStep((int) LifecycleSteps.Awake);
            }
        }

        protected void OnEnable()
        {
            // Runs on every enable, so a reactivated object can play the sound again.
            if (PlayOnEnable)
            {
                Play();
            }
            else
            {
                OnLifecycleStep((int)LifecycleSteps.OnEnable);
            }
        }

        protected void OnLifecycleStep(int stepIndex)
        {
            if (stepIndex == PlayOn)
            {
                Play();
            }
        }

        /// <summary>
        /// Play sound manual(use in inspector)
        /// </summary>
        [ContextMenu("Play")]
        public void Play()
        {
            if (!SoundAsset)
            {
                return;
            }

            // A one-shot lets repeated triggers overlap instead of restarting the source.
            SoundAsset.PlayOneShot();
        }

        /// <summary>
        /// Stop sound manual(use it in inspector)
        /// </summary>
        [ContextMenu("Stop")]
        public void Stop()
        {
            if (!SoundAsset)
            {
                return;
            }

            SoundAsset.Stop();
        }
    }
}
