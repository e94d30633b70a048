/*
 * Implements ISettings by forwarding every call to Unity's PlayerPrefs, so values persist per
 * device, and Save flushes pending writes to disk.
 */
using UnityEngine;

namespace Assets.Model.Base.Common.Settings {

public class LocalSettings : ISettings {
  public bool IsExist(string key) {
    return PlayerPrefs.HasKey(key);
  }

  /// <summary>
  /// Missing keys read as the PlayerPrefs defaults: an empty string here, and 0 from the float and
  /// int getters.
  /// </summary>
  public string GetString(string key) {
    return PlayerPrefs.GetString(key);
  }

  public float GetFloat(string key) {
    return PlayerPrefs.GetFloat(key);
  }

  public int GetInt(string key) {
    return PlayerPrefs.GetInt(key);
  }

  public void SetString(string key, string value) {
    PlayerPrefs.SetString(key, value);
  }

  public void SetFloat(string key, float value) {
    PlayerPrefs.SetFloat(key, value);
  }

  public void SetInt(string key, int value) {
    PlayerPrefs.SetInt(key, value);
  }

  public void DeleteAll() {
    PlayerPrefs.DeleteAll();
  }

  public void DeleteKey(string key) {
    PlayerPrefs.DeleteKey(key);
  }

  public void Save() {
    PlayerPrefs.Save();
  }
}

}
