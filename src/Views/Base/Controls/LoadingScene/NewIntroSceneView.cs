/*
 * Drives the story intro's narration the same way as the first intro view. It plays a fixed track
 * on enable and context-requested tracks through OnSoundSet.
 */
using Assets.ViewModel.Base.Controls.IntroScene;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Controls.LoadingScene
{
    public class NewIntroSceneView : BaseView<NewIntroSceneContext>
    {
        #region Viewer

        public PlaySound PlaySound;

        #endregion

        protected override void OnEnabled()
        {
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip("sfm_1_introStory_asset");
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
            // Calling SetSoundClip here stops the playing narration, because Stop runs before any
            // clip lookup.
            SetSoundClip(string.Empty);
        }

        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Context.ShowLanguageChooser.Set(false);
            }
        }

        private void SetSoundClip(string track)
        {
            if(PlaySound == null)
            {
                return;
            }
            // A track the loader cannot supply leaves silence instead of the previous clip.
            PlaySound.Stop();
            var audioClip = WizardSoundLoader.GetAudioClip(track, true);
            if(audioClip == null)
            {
                return;
            }
            PlaySound.SoundAsset = audioClip;
            PlaySound.Play();
        }
    }
}
