/*
 * Plays the intro narration for an intro scene context. It starts a fixed track on enable, then
 * plays whatever track name the context raises through OnSoundSet until the view is disabled.
 */
using Assets.ViewModel.Base.Controls.IntroScene;
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Controls.LoadingScene
{
    public class IntroSceneView : BaseView<IntroSceneContext>
    {
        #region Viewer

        public PlaySound PlaySound;

        #endregion

        protected override void OnEnabled()
        {
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip("sfm_2_firstIntroText_asset");
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
        }

        protected void Update()
        {
            // Escape only hides the language chooser.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Context.ShowLanguageChooser.Set(false);
            }
        }

        private void SetSoundClip(string track)
        {
            if (PlaySound == null)
            {
                return;
            }
            // Because playback stops first, a track the loader cannot supply leaves silence rather
            // than the previous clip.
            PlaySound.Stop();
            var audioClip = WizardSoundLoader.GetAudioClip(track, true);
            if (audioClip == null)
            {
                return;
            }
            PlaySound.SoundAsset = audioClip;
            PlaySound.Play();
        }
    }
}
