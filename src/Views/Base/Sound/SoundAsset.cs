/*
 * Wraps an AudioSource and a clip. Instance returns a live copy to play through. Awake makes a
 * scene object its own instance, while an asset whose Awake never ran is cloned on first use,
 * parented by SoundMixerManager, and routed to the mixer group named by AudioGroupName once.
 */
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Views.Base.Sound
{
    public class SoundAsset : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "Reset")]
        public AudioClip Clip;
        public AudioSource Source;
        [ObservableProperty(EditedCallbackName = "Reset")]
        public string AudioGroupName;

        [System.NonSerialized]
        private bool _checked;
        [System.NonSerialized]
        private SoundAsset _instance;

        public SoundAsset Instance
        {
            get
            {
                if(!_instance)
                {
                    // The clone's own Awake sets its _instance to itself.
                    GameObject copy = Instantiate(gameObject);
                    if(copy)
                    {
                        _instance = copy.GetComponent<SoundAsset>();
                        // Place reads Instance again. _instance is already set, so no second copy
                        // is made.
                        Place();
                    }
                }

                CheckAndConnect();
                return _instance;
            }
        }

        protected void Awake()
        {
            _instance = this;
        }


        public void Play()
        {
            if (!Instance)
            {
                return;
            }

            // A clip already set on the AudioSource takes precedence over Clip.
            if(!Instance.Source.clip)
            {
                Instance.Source.clip = Clip;
            }

            Instance.Source.Play();
        }

        public void PlayOneShot()
        {
            if (!Instance)
            {
                return;
            }

            Instance.Source.PlayOneShot(Clip);
        }

        public void Stop()
        {
            // Uses the field rather than Instance, so stopping never creates a copy.
            if(!_instance)
            {
                return;
            }

            _instance.Source.Stop();
        }

        public void CheckAndConnect()
        {
            // Connects at most once, and only while the source has no output group.
            if (!_checked && _instance && _instance.Source && !_instance.Source.outputAudioMixerGroup)
            {
                Connect();
            }
        }

        public void Connect()
        {
            SoundMixerManager.ConnectSource(AudioGroupName, _instance.Source);
            // Marked after the call regardless of whether ConnectSource postponed, found no group,
            // or connected, so Instance never retries.
            _checked = true;
        }

        public void Place()
        {
            SoundMixerManager.PlaceSound(Instance);
        }

    }
}
