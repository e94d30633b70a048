/*
 * Runs the same intro flow as the other intro view but starts a different track. Enabling hooks
 * OnSoundSet and plays the story track, and Escape hides the language chooser.
 */
using Assets.Views.Base.Common;
using Assets.Views.Base.Sound;
using Assets.Views.Base.Controls.Wizard.Helpers;
using Assets.ViewModel.Base.Controls.IntroScene;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.LoadingScene
{
    public class NewIntroSceneView : BaseView<NewIntroSceneContext>
    {
        public PlaySound PlaySound;

        #region Lifecycle

        protected override void OnEnabled()
        {
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip("sfm_1_introStory_asset");
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
            // Calls SetSoundClip with an empty name so that its Stop() halts the playing clip when
            // the view is disabled.
            SetSoundClip(string.Empty);
        }

        #endregion


        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Context.ShowLanguageChooser.Set(false);
            }
        }

        /// <summary>
        /// Stopping first means a name with no matching clip ends in silence.
        /// </summary>
        private void SetSoundClip(string track)
        {
            if (PlaySound == null)
                return;

            PlaySound.Stop();

            var clip = WizardSoundLoader.GetAudioClip(track);

            if (clip == null)
                return;

            PlaySound.SoundAsset = clip;
            PlaySound.Play();
        }
    }
}
