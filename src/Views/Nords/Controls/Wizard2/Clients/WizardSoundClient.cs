/*
 * Singleton that plays the wizard voice-over for each active step. One frame after starting, it
 * subscribes to WizardManager2's step changes and plays for the current step. On each change it
 * stops the current sound, picks a track and plays it through PlaySound. The intro and outro steps
 * use a per-character voice unless the culture language is Russian. In that case, as for every
 * other step, the manager's track is used. Tracks are loaded from bundles by name and skipped when
 * missing or without a SoundAsset.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Clients
{
	public class WizardSoundClient : SingletonBehavior<WizardSoundClient>
	{
		public PlaySound PlaySound;
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public int IntroStep;
		[WizardEnumsHelpers.WizardStepIdAsInt]
		public int OutroStep;
		public List<string> IntroVoices;
		public List<string> OutroVoices;

		protected override bool DestroyOnLoad
		{
			get { return true;}
		}

		protected override void OnStarting()
		{
			StartCoroutine(SubscribeWithDelay());
		}

		private IEnumerator SubscribeWithDelay()
		{
			// Delays the subscription by one frame after starting.
			yield return null;

			SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged += TryPlaySound;
			TryPlaySound();
		}

		protected void OnDisable()
		{
			// Unsubscribes on both disable and destroy. Only SubscribeWithDelay subscribes, so
			// re-enabling does not reattach the handler.
			Unsubscribe();
		}

		protected override void OnDestroying()
		{
			Unsubscribe();
		}

		private void Unsubscribe()
		{
			if (SingletonBehavior<WizardManager2>.Instance != null) {
				SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged -= TryPlaySound;
			}
		}

		protected void TryPlaySound()
		{
			// Stopped first, so a step with no track ends the previous voice instead of letting it
			// play on.
			PlaySound.Stop();
			string trackName;
			var locale = GetLocale();
			// Example: if the active step equals IntroStep and the culture is "en", the
			// character's intro voice is used; with "ru" it falls through to the manager's track.
			if (SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId == IntroStep && !locale.Equals("ru")) {
				trackName = GetCharacterVoice(true);
			}
			else if (SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId == OutroStep && !locale.Equals("ru")) {
				trackName = GetCharacterVoice(false);
			}
			else {
				trackName = SingletonBehavior<WizardManager2>.Instance.GetSoudTrack();
			}

			if (string.IsNullOrEmpty(trackName)) {
				return;
			}

			var soundAsset = Base.AppView.Bundles.GetGameObject(trackName);
			SetUpTrack(soundAsset);
		}

		private string GetLocale()
		{
			CultureInfo info = AppViewModel.GetCurrentCulture();

			return info.TwoLetterISOLanguageName;
		}

		private void SetUpTrack(GameObject soundAsset)
		{
			if (soundAsset == null) {
				return;
			}

			var sound = soundAsset.GetComponent<SoundAsset>();
			
			if(sound == null) {
				return ;
			}

			PlaySound.SoundAsset = sound;
			PlaySound.Play();
		}

		private string GetCharacterVoice(bool isIntro)
		{
			int characterTypeId;
			// The read context is disposed at the end of the using block, so only the id is kept.
			using (var context = AppModel.ReadUserOrUseCurrent()) {
				characterTypeId = context.Character.CharacterTypeId;
			}
			// Character type ids start at 1: id 1 reads index 0, id 2 index 1. Each voice list
			// therefore needs one entry per character type, in id order.
			return isIntro ? IntroVoices[characterTypeId - 1] : OutroVoices[characterTypeId - 1];
		}

		public void Stop()
		{
			PlaySound.Stop();
		}
	}
}
