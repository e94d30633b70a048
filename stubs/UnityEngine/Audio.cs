// Stands in for the Unity engine: audio sources, clips and mixers. They keep the values set on them and play nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Plays nothing: a played clip counts as playing for its length (scaled by pitch), or forever when looping.</summary>
    public class AudioSource : Behaviour
    {
        float _startedAt = -1;
        public AudioSource() { volume = 1; pitch = 1; }
        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public bool loop { get; set; }
        public float minDistance { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time
        {
            get { return isPlaying ? (Time.time - _startedAt) * pitch : 0; }
            set { if (_startedAt >= 0) _startedAt = Time.time - value / (pitch != 0 ? pitch : 1); }
        }
        public bool isPlaying
        {
            get { return _startedAt >= 0 && clip && (loop || (Time.time - _startedAt) * pitch < clip.length); }
        }
        public void Play() { _startedAt = Time.time; }
        public void PlayOneShot(AudioClip c) { }
        public void Stop() { _startedAt = -1; }
    }

}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    /// <summary>Keeps the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> _groups = new Dictionary<string, AudioMixerGroup>();
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
        /// <summary>The group named by the path's last part, made on first use.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var name = (subPath ?? "").Split('/').Last();
            AudioMixerGroup g;
            if (!_groups.TryGetValue(name, out g)) _groups[name] = g = new AudioMixerGroup { name = name };
            return new[] { g };
        }
    }
}
