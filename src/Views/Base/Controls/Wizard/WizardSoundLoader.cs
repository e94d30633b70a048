/*
 * Loads a wizard SoundAsset by track name, either from a locale-specific Resources path or from
 * asset bundles. It returns null when the track is empty or nothing is found.
 */
using System.Globalization;
using Assets.Views.Base.Sound;
using Assets.ViewModel.Base;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	public static class WizardSoundLoader
	{
		private const string ResourcePath     = "Prefabs/Controls/Wizard/Sound/";

		public static SoundAsset GetAudioClip(string track, bool localPrefab = false)
		{
			if (string.IsNullOrEmpty(track))
			{
				return null;
			}

			string locale  = GetLocale();
			// Example: track "intro" with an English culture gives
			// Prefabs/Controls/Wizard/Sound/en/intro. This path is used only for local prefabs;
			// bundles are searched by the bare track name.
			string path    = string.Format("{0}{1}/{2}", ResourcePath, locale, track);

			GameObject soundGameObject = localPrefab
				? Resources.Load <GameObject>(path)
				: AppView.Bundles.GetGameObject(track);
			if (soundGameObject != null) {
				return soundGameObject.GetComponent<SoundAsset>();
			}
			return null;
		}

		private static string GetLocale()
		{
			CultureInfo info = AppViewModel.GetCurrentCulture();

			return info.TwoLetterISOLanguageName;
		}
	}
}
