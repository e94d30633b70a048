/*
 * Keeps the sound and music flags stored in the user's game settings in step with the device-local
 * settings. Setters write the stored flag, mark the settings dirty so GetIfDirty hands them out,
 * copy the value to the local setting and raise OnChanged. Getters copy the stored value over a
 * disagreeing local setting. ApplySettings goes the other way, pushing the local settings into the
 * stored flags on the main thread, while SaveOptionToLocal copies the stored flags to local
 * without marking anything dirty.
 */
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Users
{
	public class GameSettingsWrapper : GameSettingsWrapperReadOnly
	{
		public GameSettingsWrapper(User user)
			: base(user)
		{
		}

		/// <summary>
		/// Sounds state that came from server.
		/// </summary>
		public new bool SoundsEnabled
		{
			get
			{
				// Reading repairs the local setting whenever it disagrees with the stored flag, so
				// the stored value wins on every read.
				if (SettingsData.SoundsEnabled != (AppModel.Settings.SoundEnabledLocal == SettingState.Enabled))
				{
					AppModel.Settings.SoundEnabledLocal = SettingsData.SoundsEnabled ? SettingState.Enabled : SettingState.Disabled;
				}
				return SettingsData.SoundsEnabled;
			}
			set
			{
				// An unchanged value leaves the dirty flag, local setting and event untouched.
				if (SettingsData.SoundsEnabled == value) return;

				SettingsData.SoundsEnabled = value;
				SettingsDirty = true;

				AppModel.Settings.SoundEnabledLocal = value ? SettingState.Enabled : SettingState.Disabled;
				OnChanged.Enqueue();
			}
		}

		/// <summary>
		/// Music state that came from server
		/// </summary>
		public new bool MusicEnabled
		{
			get
			{
				if (SettingsData.MusicEnabled != (AppModel.Settings.MusicEnabledLocal == SettingState.Enabled))
				{
					AppModel.Settings.MusicEnabledLocal = SettingsData.MusicEnabled ? SettingState.Enabled : SettingState.Disabled;
				}
				return SettingsData.MusicEnabled;
			}
			set
			{
				if (SettingsData.MusicEnabled == value) return;

				SettingsData.MusicEnabled = value;
				SettingsDirty = true;

				AppModel.Settings.MusicEnabledLocal = value ? SettingState.Enabled : SettingState.Disabled;
				OnChanged.Enqueue();
			}
		}

		public void ApplySettings()
		{
			AppModel.MainThread.DispatchOrEnqueue("GameSettingsWrapper.ApplySettings", () =>
			{
				// Anything but Disabled counts as enabled, and going through the setters marks the
				// settings dirty only when a value actually changes.
				SoundsEnabled = AppModel.Settings.SoundEnabledLocal != SettingState.Disabled;
				MusicEnabled = AppModel.Settings.MusicEnabledLocal != SettingState.Disabled;
				return;
			});
		}

		public void SaveOptionToLocal()
		{
			AppModel.Settings.SoundEnabledLocal = SettingsData.SoundsEnabled ? SettingState.Enabled : SettingState.Disabled;
			AppModel.Settings.MusicEnabledLocal = SettingsData.MusicEnabled ? SettingState.Enabled : SettingState.Disabled;
		}
	}
}
