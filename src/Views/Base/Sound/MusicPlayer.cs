/*
 * Plays the entries of Playlist through one coroutine at a time. TryPlayTrack stops the running
 * coroutine and starts a new one. A one-entry playlist loops on its AudioSource. With more
 * entries, the coroutine waits for the clip to end and then calls PlayNext, which wraps past the
 * last entry. PlayOn selects the lifecycle step that starts playback, and OnDisable records
 * whether OnEnable should resume a multi-track playlist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Sound
{
    /// <inheritdoc />
    /// <summary>
    /// Music Track Player
    /// </summary>
    public class MusicPlayer : MonoBehaviour
    {
        /// <inheritdoc />
        public int Track { get; private set; }

        /// <summary>
        /// SoundAsset list
        /// </summary>
        public List<SoundAsset> Playlist;

        /// <summary>
        /// Randomize first start time
        /// </summary>
        public bool RandomFirstStartTime;

        /// <summary>
        /// On event play/stop/start
        /// </summary>
        [EnumForInteger("LifecycleSteps")]
        public int PlayOn;

        /// <summary>
        /// The entry started last. It is stopped before the next one starts and by Stop.
        /// </summary>
        private SoundAsset _currentSoundAsset;

        /// <summary>
        /// Curent loop PlattTrackCoroutine
        /// </summary>
        protected IEnumerator CurrentCoroutine;

        /// <summary>
        /// Set when OnDisable stopped a multi-track playlist, so OnEnable starts it again
        /// </summary>
        private bool _resumeOnEnable;

        protected void Awake()
        {
        }

        protected void OnEnable()
        {
            // The resume flag is cleared before Play, so one disable triggers at most one resume.
            if (PlayOn == (int)LifecycleSteps.OnEnable || _resumeOnEnable)
            {
                _resumeOnEnable = false;
                Play();
            }
        }

        /// <summary>
        /// A PlayOn of Awake is handled here, because Awake itself does nothing.
        /// </summary>
        protected void Start()
        {
            if (PlayOn == (int)LifecycleSteps.Start ||
                PlayOn == (int)LifecycleSteps.Awake)
            {
                Play();
            }
        }

        /// <inheritdoc />
        public void Play()
        {
            Play(false);
        }

        /// <summary>
        /// Play current music track
        /// </summary>
        public void Play(bool randomStartTime)
        {
            if (randomStartTime)
            {
                RandomFirstStartTime = true;
            }
            // Track is not reset by Stop, so Play restarts the last started entry.
            TryPlayTrack(Track);
        }

        /// <summary>
        /// Stop current music track
        /// </summary>
        public void Stop()
        {
            // The coroutine is stopped first, so it cannot call PlayNext once the source stops.
            if (CurrentCoroutine != null)
            {
                StopCoroutine(CurrentCoroutine);
                CurrentCoroutine = null;
            }
            if (_currentSoundAsset)
            {
                _currentSoundAsset.Stop();
            }
        }

        /// <summary>
        /// Start track number
        /// </summary>
        protected IEnumerator PlayTrackCoroutine(int trackNumber)
        {
            if (_currentSoundAsset)
            {
                _currentSoundAsset.Stop();
            }

            // With an empty playlist nothing plays, and the previous entry has already been
            // stopped above.
            if (Playlist.Count == 0)
            {
                yield break;
            }

            // Wraps one step either way: with 3 entries, 3 becomes 0 and -1 becomes 2.
            if (trackNumber >= Playlist.Count)
            {
                trackNumber = 0;
            }

            if (trackNumber < 0)
            {
                trackNumber = Playlist.Count + trackNumber;
            }

            var track = Playlist[trackNumber];
            // A missing entry ends the coroutine without changing Track, so nothing advances.
            if (!track)
            {
                yield break;
            }

            Track = trackNumber;
            _currentSoundAsset = track;
            if (RandomFirstStartTime)
            {
                // Random.Range with ints excludes the upper bound: a 125.7 s clip starts at a
                // whole second from 0 to 124. The flag is cleared so only the first play is
                // randomised.
                _currentSoundAsset.Instance.Source.time = Random.Range(0, (int)track.Clip.length);

                RandomFirstStartTime = false;
            }
            else
            {
                _currentSoundAsset.Instance.Source.time = 0;
            }
            _currentSoundAsset.Play();

            if (Playlist.Count == 1)
            {
                // A single entry loops on the AudioSource, and the coroutine ends here.
                _currentSoundAsset.Instance.Source.loop = true;
            }
            else
            {
                yield return null;
                // Waits for what is left of the clip, for example 90 s for a 120 s clip started at
                // 30 s. It then polls every 0.05 s until the source stops.
                yield return new WaitForSeconds(track.Clip.length - _currentSoundAsset.Instance.Source.time);
                while (_currentSoundAsset.Instance.Source.isPlaying)
                {
                    yield return new WaitForSeconds(0.05f);
                }
                PlayNext();
            }
        }

        /// <summary>
        /// Play next music track in Playlist
        /// </summary>
        [ContextMenu("Play next track")]
        public void PlayNext()
        {
            TryPlayTrack(Track + 1);
        }

        /// <summary>
        /// Play previous music track in Playlist
        /// </summary>
        [ContextMenu("Play previous track")]
        public void PlayPrev()
        {
            TryPlayTrack(Track - 1);
        }

        /// <summary>
        /// Try play current SoundAsset
        /// </summary>
        public void TryPlayTrack(int trackNumber)
        {
            // Returns when the component has been destroyed, so no coroutine is started on it.
            if (!this)
            {
                return;
            }

            if (CurrentCoroutine != null)
            {
                StopCoroutine(CurrentCoroutine);
            }
            CurrentCoroutine = PlayTrackCoroutine(trackNumber);
            StartCoroutine(CurrentCoroutine);
        }

        protected void OnDisable()
        {
            // Resume only when a coroutine had been started and the playlist has more than one
            // entry.
            _resumeOnEnable = CurrentCoroutine != null && Playlist.Count > 1;
            Stop();
        }
    }
}
