/*
 * Plays intro audio and lets Escape dismiss the language chooser in the intro scene. Enabling
 * subscribes SetSoundClip to the context's OnSoundSet event and starts the first track. Disabling
 * unsubscribes, so the context can switch tracks only while this view is active.
 */
using Assets.Views.Base.Common;
using Assets.Views.Base.Controls.Wizard.Helpers;
using Assets.Views.Base.Sound;
using Assets.ViewModel.Base.Controls.IntroScene;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.LoadingScene
{
    public class IntroSceneView : BaseView<IntroSceneContext>
    {
        public PlaySound PlaySound;

        #region Lifecycle

        protected override void OnEnabled()
        {
            Context.OnSoundSet += SetSoundClip;
            SetSoundClip("sfm_2_firstIntroText_asset");
        }

        protected override void OnDisabled()
        {
            Context.OnSoundSet -= SetSoundClip;
        }

        #endregion

        #region Logic

        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Context.ShowLanguageChooser.Set(false);
            }
        }

        /// <summary>
        /// Stops the current sound before looking up the new clip, so a track name with no clip
        /// leaves silence rather than the old track playing on.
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

        #endregion
    }
}
