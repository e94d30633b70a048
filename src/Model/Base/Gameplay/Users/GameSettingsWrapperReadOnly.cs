/*
 * Holds the user's game settings data together with a dirty flag that the writable subclass sets
 * on changes. GetIfDirty hands the data out once per change, and the getters read sound, music and
 * locale straight from it.
 */
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Events;

namespace Assets.Model.Base.Gameplay.Users
{
	using Data;

	public abstract class GameSettingsWrapperReadOnly
	{
		protected bool SettingsDirty;

		protected UserGameSettings SettingsData;

		public UserEvent OnChanged = new UserEvent("GameSettingsWrapper.OnChanged");

		protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		protected GameSettingsWrapperReadOnly(User user)
		{
			SettingsData = user.GameData.UserGameSettings.MustBeUpdatable();
		}

		/// <summary>
		/// Clears the flag on return, so a second call gives null until a setter marks the settings
		/// dirty again.
		/// </summary>
		public UserGameSettings GetIfDirty()
		{
			if (!SettingsDirty)
				return null;
			SettingsDirty = false;
			return SettingsData;
		}

		public string LocaleName
		{
			get
			{
				// A null stored locale falls back to the device culture's name.
				return SettingsData.LocaleName ?? AppModel.Settings.GetDeviceCulture().Name;
			}
		}

		public bool SoundsEnabled
		{
			get { return SettingsData.SoundsEnabled; }
		}

		public bool MusicEnabled
		{
			get { return SettingsData.MusicEnabled; }
		}
	}
}
