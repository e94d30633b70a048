/*
 * Chooses the audio clip a PlaySound component will use, taking it from Clips by a bound int
 * index. Bind subscribes and applies the current value at once. Out-of-range or empty entries fall
 * back to DefaultSound.
 */
namespace Assets.Views.Base.Common.Binding.UI
{
    using System.Collections.Generic;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.Views.Base.Common.Binding.Core;
    using Assets.Views.Base.Sound;
    using UnityEngine;

    public class MultiSoundClipBinding : NguiBinding
    {
        public PlaySound SoundScript;
        public AudioClip DefaultSound;
        public List<AudioClip> Clips;

        private Property<int> _index;

        protected override void Bind()
        {
            this._index = FindProperty<int>(Path);

            if (this._index != null)
                this._index.OnChange += OnChanged;

            // Applies the current value right away instead of waiting for the first change.
            OnChanged();
        }

        protected override void Unbind()
        {
            // Only detaches the handler; _index keeps its last reference.
            if (this._index != null)
                this._index.OnChange -= OnChanged;
        }

        private void OnChanged()
        {
            // With no clips configured, the existing clip is kept and is not replaced by
            // DefaultSound.
            if (_index == null || Clips == null || Clips.Count == 0)
                return;

            // A negative index, an index past the end of the list, or an empty slot, falls back to
            // DefaultSound.
            if (_index.Value < 0 || _index.Value >= Clips.Count || Clips[_index.Value] == null)
            {
                SoundScript.audioClip = DefaultSound;
                return;
            }

            SoundScript.audioClip = Clips[_index.Value];
        }
    }
}
