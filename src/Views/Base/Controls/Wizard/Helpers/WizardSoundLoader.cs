/*
 * Loads a wizard voice track as a SoundAsset, from Resources under a per-locale folder or from the
 * asset bundles by the bare track name.
 */
using Assets.Views.Base.Sound;
using Assets.Model.Base.Common.Settings;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Helpers
{
	public static class WizardSoundLoader
	{
		private const string ResourcePath = "Prefabs/Controls/Wizard/Sound/";

		public static SoundAsset GetAudioClip(string track, bool localPrefab = false)
		{
			if (string.IsNullOrEmpty(track))
				return null;

			var locale = LanguageHelper.GetCurrentLocaleShortName();
			// With locale "en" and track "intro", the path is
			// "Prefabs/Controls/Wizard/Sound/en/intro". It is used only when localPrefab is true.
			var trackPath = string.Format("{0}{1}/{2}", ResourcePath, locale, track);
			
			var asset = localPrefab ? Resources.Load<GameObject>(trackPath) : AppView.Bundles.GetGameObject(track);
			if (asset != null)
			{
				return asset.GetComponent<SoundAsset>();
			}
			
			return null;
		}
	}
}
