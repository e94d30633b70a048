using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Views.Base.Sound
{
    /// <inheritdoc />
    /// <summary>
    /// Plays sound on prefab
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioPlayRandomiser : MonoBehaviour
    {
        /// <summary>
        /// Sound played on duration
        /// </summary>
        public SoundAsset Asset;

        public int PlayDelayMin;
        public int PlayDelayMax;
        public bool Loop;

        private Coroutine _coroutine;

        /// <summary>
        /// Start play sound
        /// </summary>
        protected void OnEnable()
        {
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(PlayCoroutine());
        }

        /// <summary>
        /// Play small delay, call play
        /// </summary>
        protected IEnumerator PlayCoroutine()
        {
            // Falls back to a SoundAsset on the same object when none is assigned.
            if (!Asset)
            {
                Asset = GetComponent<SoundAsset>();
            }

            do
            {
                // The int overload of Random.Range excludes the maximum, so the delay is
                // PlayDelayMin up to PlayDelayMax minus one seconds.
                yield return new WaitForSeconds(Random.Range(PlayDelayMin, PlayDelayMax));
                // Plays once when Loop is false, otherwise repeats with a fresh delay each time.
                Asset.Play();
            } while (Loop);
        }
    }
}
