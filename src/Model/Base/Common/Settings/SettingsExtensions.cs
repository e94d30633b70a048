/*
 * Adds typed JSON load and store on top of any ISettings, and both calls check the main thread
 * first. Get returns null when the key is empty or unreadable, and can delete an unreadable entry.
 * Set serializes and saves at once.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Login;
using UnityEngine;

namespace Assets.Model.Base.Common.Settings {

public static class SettingsExtensions {
  private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

  public static T Get<T>(this ISettings settings, string key, bool deleteIfBroken = false) where T : class {
    AppModel.MainThread.CheckCurrent();

    if (key == null)
      throw new ArgumentNullException("key");

    T loadedSaveData = default(T);
    try {
      // Reads from the settings passed in, the same store that deletion below goes
      // through.
      var json = settings.GetString(key);
      if (!string.IsNullOrEmpty(json))
        loadedSaveData = Json.JsonMain.FromJsonStr<T>(json);
    } catch (Exception e) {
      // Errors from reading or parsing land here; with deleteIfBroken the entry is removed and
      // saved, so the next call reads an empty value and returns null quietly.
      if (deleteIfBroken) {
        Log.Error(string.Format("Failed to load local saved user data! Saved data will be reseted!\nKey: '{0}'", key), e);
        settings.DeleteKey(key);
        settings.Save();
      } else {
        Log.Error(string.Format("Failed to load local saved user data!\nKey: '{0}'", key), e);
      }
    }

    return loadedSaveData;
  }

  public static void Set<T>(this ISettings settings, string key, T data) where T : class {
    AppModel.MainThread.CheckCurrent();

    if (key == null)
      throw new ArgumentNullException("key");

    // Null data is refused, so storing an object can never leave an empty entry.
    if (data == null)
      throw new ArgumentNullException("data");

    settings.SetString(key, Json.JsonMain.ToJsonStr(data));
    // Saving after every write persists each Set at once.
    settings.Save();
  }
}

}
