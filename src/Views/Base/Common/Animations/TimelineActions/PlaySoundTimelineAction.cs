/*
 * Plays sound assets when an animation timeline reaches a mark, and lets gameplay retune their
 * pitch for slow motion. Each enabled instance sits in the shared static Holder list: it is added
 * in OnEnable and removed in OnDisable, so EnableSlowMotion and DisableSlowMotion reach only
 * enabled actions. DoAction plays every list item whose ActivateString equals the mark and records
 * whether that mark was the fatality mark. EnableSlowMotion skips actions flagged that way, so
 * fatality sounds keep their normal pitch.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
    public class PlaySoundTimelineAction : TimelineAction
    {
        /// <summary>
        /// Shared by all instances and holds only the actions that are currently enabled.
        /// </summary>
        protected static List<PlaySoundTimelineAction> Holder = new List<PlaySoundTimelineAction>();
        private const string FatalityString = "Fatality";

        public List<AnimationSoundListItem> Sounds;
        public float MinDistance = 5f;
        public bool InstaniateHere = true;

        /// <summary>
        /// Set only in DoAction, from the latest mark received while sound is enabled.
        /// </summary>
        public bool IsFatalitySound { get; private set; }

        /// <summary>
        /// Sets pitch to timeScale on every playable source of non-fatality actions, skipping items
        /// with no asset or source; for example, 0.5 plays them at half pitch.
        /// </summary>
        public static void EnableSlowMotion(float timeScale)
        {
            var activeSounds = Holder.Where(action => !action.IsFatalitySound);
            foreach (var action in activeSounds)
            {
                var sounds = action.Sounds.Where(item => item != null && item.SoundAsset && item.SoundAsset.Source);
                foreach (var sound in sounds)
                {
                    sound.SoundAsset.Source.pitch = timeScale;
                }
            }
        }

        /// <summary>
        /// Restores pitch 1 on all enabled actions, fatality ones included.
        /// </summary>
        public static void DisableSlowMotion()
        {
            foreach (var action in Holder)
            {
                var sounds = action.Sounds.Where(item => item != null && item.SoundAsset && item.SoundAsset.Source);
                foreach (var sound in sounds)
                {
                    sound.SoundAsset.Source.pitch = 1f;
                }
            }
        }

        protected override void Awake()
        {
            // Reparents each instantiated sound object under this action at local origin, so
            // positional audio comes from here.
            if (InstaniateHere)
            {
                var allSounds = Sounds.Where((item, i) => item.SoundAsset && item.SoundAsset.Instance);
                foreach (var sound in allSounds)
                {
                    sound.SoundAsset.Instance.transform.parent = transform;
                    sound.SoundAsset.Instance.transform.localPosition = Vector3.zero;
                }
            }
        }

        protected void OnEnable()
        {
            Holder.Add(this);
        }

        protected void OnDisable()
        {
            Holder.Remove(this);
        }

        public override void DoAction(string mark)
        {
            if(!SoundMixerManager.SoundEnalbed)
            {
                return;
            }

            IsFatalitySound = mark == FatalityString;

            if(Sounds == null || Sounds.Count == 0)
            {
                Debug.LogError("Sounds is null", gameObject);
                return;
            }

            var aSounds = Sounds.Where(s => s != null && s.SoundAsset && s.ActivateString == mark);
            
            var enumerator = aSounds.GetEnumerator();
            while(enumerator.MoveNext())
            {
                var soundElement = enumerator.Current;

                soundElement.SoundAsset.PlayOneShot();
                soundElement.SoundAsset.Source.minDistance = MinDistance;
            }
        }

        [System.Serializable]
        public class AnimationSoundListItem
        {
            public AudioClip AudioClip;
            public SoundAsset SoundAsset;
            public string ActivateString;
        }
    }
}
