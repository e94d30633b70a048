/*
 * Plays the wizard voice-over for the active step. One frame after start it subscribes
 * TryPlaySound to the manager's step-change event and runs it once for the current step. Disabling
 * or destroying removes that subscription. Each run stops the current sound, picks a track, loads
 * it from the asset bundles and plays its SoundAsset.
 */
using System.Collections;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Sound;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Views.Base.Controls.Wizard.Clients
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
			get { return true; }
		}

		protected override void OnStarting()
		{
			StartCoroutine(SubscribeWithDelay());
		}

		private IEnumerator SubscribeWithDelay()
		{
			yield return null;

			SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged += TryPlaySound;
			TryPlaySound();
		}

		protected void OnDisable()
		{
			Unsubscribe();
		}

		protected override void OnDestroying()
		{
			Unsubscribe();
		}
		
		private void Unsubscribe()
		{
			if (SingletonBehavior<WizardManager>.Instance != null)
				SingletonBehavior<WizardManager>.Instance.ActiveWizardStepsChanged -= TryPlaySound;
		}

		protected void TryPlaySound()
		{
			PlaySound.Stop();
			
			string track;
			var locale = LanguageHelper.GetCurrentLocaleShortName();

			// Intro and outro steps use character voices in every locale except "ru". In "ru" they
			// fall back to the manager's step track, like any other step.
			if (SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId == IntroStep && !locale.Equals("ru"))
			{
				track = GetCharacterVoice(true);
			}
			else if (SingletonBehavior<WizardManager>.Instance.ActiveWizardStepId == OutroStep && !locale.Equals("ru"))
			{
				track = GetCharacterVoice(false);
			}
			else
			{
				track = SingletonBehavior<WizardManager>.Instance.GetSoudTrack();
			}

			// An empty track leaves the sound stopped, because Stop has already run above.
			if (string.IsNullOrEmpty(track))
				return;

			var track_go = AppView.Bundles.GetGameObject(track);
			SetUpTrack(track_go);
		}
		
		private void SetUpTrack(GameObject soundAsset)
		{
			if (soundAsset == null)
				return;

			var track = soundAsset.GetComponent<SoundAsset>();

			if (track == null)
				return;

			PlaySound.SoundAsset = track;
			PlaySound.Play();
		}

		private string GetCharacterVoice(bool isIntro)
		{
			var typeId = 0;

			using (var userContext = AppModel.ReadUserOrUseCurrent())
			{
				typeId = userContext.Character.CharacterTypeId;
			}

			// Character type ids are 1-based, so type 1 reads index 0 and type 3 reads index 2.
			// Each list needs one entry per character type, in id order.
			return isIntro ? IntroVoices[typeId - 1] : OutroVoices[typeId - 1];
		}

		public void Stop()
		{
			PlaySound.Stop();
		}
	}
}
