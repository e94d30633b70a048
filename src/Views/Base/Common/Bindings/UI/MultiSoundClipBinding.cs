/*
 * Sets a PlaySound's clip from the Clips entry picked by an int property at Path. The choice is
 * made again whenever that property changes.
 */
using System.Collections.Generic;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Common.Bindings.UI
{
    public class MultiSoundClipBinding : Core.Binding
    {
        public PlaySound SoundScript;

        public AudioClip DefaultSound;

        public List<AudioClip> Clips;

        private Property<int> _index;

        protected override void Bind()
        {
            _index = FindProperty<int>(Path);
            if (_index != null)
            {
                _index.OnChange += OnChanged;
            }
            // Runs once at bind time so the clip is set even when no property is found, in which
            // case DefaultSound is used.
            OnChanged();
        }

        protected override void Unbind()
        {
            if (_index != null)
            {
                _index.OnChange -= OnChanged;
            }
        }

        private void OnChanged()
        {
            // With no clips configured, the sound script keeps whatever clip it already has.
            if (Clips == null || Clips.Count == 0)
                return;

            // A missing or out-of-range index, or a null entry, falls back to DefaultSound.
            if (_index == null || _index.Value < 0 || _index.Value >= Clips.Count || Clips[_index.Value] == null)
            {
                SoundScript.audioClip = DefaultSound;
            }
            else
            {
                SoundScript.audioClip = Clips[_index.Value];
            }
        }
    }
}
