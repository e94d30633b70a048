/*
 * Central settings hub: holds server, device and feature settings objects that are assigned from
 * outside, and wraps device-local preferences kept under fixed keys. Most properties read an int
 * from the local store and cast it to SettingState, and each setter writes and saves at once.
 * Update refreshes the game server, features and log service from a sign-in result, and caches one
 * feature flag locally. Locale handling uses the server credentials while the app model is active
 * and the saved two-letter code otherwise, saving the code each time it resolves one from the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Dependencies.Helpers;
using Assets.Model.Base.Common.Logging;
using Assets.Model.Base.Gameplay.IntroScreen;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.LogServer;

namespace Assets.Model.Base.Common.Settings {
  public class SettingsManager {
    private const string GameLocaleNameKey = "GameCultureKey";
    private const string HdModeKey = "HdMode";
    private const string HdModeAllowedKey = "HdModeAllowed";
    private const string AnimationKey = "AnimationEnabled";
    private const string AnimationStateWasChangedKey = "AnimationStateWasChangedKey";
    private const string NotificationKey = "NotificationEnabled";
    private const string SoundKey = "SoundEnabled";
    private const string MusicKey = "MusicEnabled";
    private const string AverageFpsKey = "AverageFps";
    private const string IntroGroupKey = "IntroGroup";
    private const string DeviceGuidKey = "DeviceGuidKey";
    private const string CanUseKayakoKey = "CanUseKayakoKey";

    private const string KnownAcceptedInvitesCountKey = "KnownAcceptedInvitesCount";
    private const string KnownPostsIdsKey = "KnownPostsIds";

    /// <summary>
    /// The persisted per-device store that every property below reads and writes.
    /// </summary>
    public readonly LocalSettings Local = new LocalSettings();
    public readonly CloudSettings Cloud = new CloudSettings();
    public DeviceData Device;
    public string AppBundleName;
    public AuthServerSettings AuthServer;
    public GameServerSettings GameServer;

    public LogServiceSettings LogService;
    public BundleSettings Bundles;
    public IntroScreenData WelcomeScreenData;
    public string InstallReferredUrl;
    public CommonSocialData SocialUser;
    public FeatureSettings Features;
    public bool AnimationBlocked;

    public SettingsManager() {}

    /// <summary>
    /// Raw stored states read as Undefined when never written.
    /// </summary>
    public SettingState HdModeAllowed {
      get { return (SettingState)Local.GetInt(HdModeAllowedKey); }
      set {
        Local.SetInt(HdModeAllowedKey, (int)value);
        Local.Save();
      }
    }

    public SettingState HdModeEnabled {
      get { return (SettingState)Local.GetInt(HdModeKey); }
      set {
        Local.SetInt(HdModeKey, (int)value);
        Local.Save();
      }
    }

    public SettingState AnimationEnabled {
      get {
        // A block overrides the stored value without changing it.
        if (AnimationBlocked)
          return SettingState.Disabled;
        var state = (SettingState)Local.GetInt(AnimationKey);
        // The first read stores Enabled, so the default becomes persistent.
        if (state == SettingState.Undefined) {
          state = SettingState.Enabled;
          Local.SetInt(AnimationKey, (int)state);
          Local.Save();
        }
        return state;
      }
      set {
        // Records that a choice was made, which GetAnimationLocalState relies on.
        AnimationStateWasChanged = 1;
        Local.SetInt(AnimationKey, (int)value);
        Local.Save();
      }
    }

    private int AnimationStateWasChanged {
      get { return Local.GetInt(AnimationStateWasChangedKey); }
      set {
        Local.SetInt(AnimationStateWasChangedKey, value);
        Local.Save();
      }
    }

    public SettingState NotificationsEnabled {
      get { return (SettingState)Local.GetInt(NotificationKey); }
      set {
        Local.SetInt(NotificationKey, (int)value);
        Local.Save();
      }
    }

    public int AverageFps {
      get { return Local.GetInt(AverageFpsKey); }
      set {
        Local.SetInt(AverageFpsKey, value);
        Local.Save();
      }
    }

    public void SetAverageFps(int fps) {
      // A zero sample is ignored, so a stored 0 means no data yet.
      if (fps == 0)
        return;
      var prevFps = AverageFps;
      // A running pairwise mean with truncating integer division: 40 then 60 gives 50, and a
      // further 20 gives 35.
      var averageFps = prevFps == 0 ? fps : (prevFps + fps) / 2;
      AverageFps = averageFps;
    }

    public SettingState SoundEnabledLocal {
      get { return (SettingState)Local.GetInt(SoundKey); }
      set {
        Local.SetInt(SoundKey, (int)value);
        Local.Save();
      }
    }

    public SettingState MusicEnabledLocal {
      get { return (SettingState)Local.GetInt(MusicKey); }
      set {
        Local.SetInt(MusicKey, (int)value);
        Local.Save();
      }
    }

    public int IntroGroup {
      // -1 means no group was ever stored, which is distinct from a stored 0.
      get { return !Local.IsExist(IntroGroupKey) ? -1 : Local.GetInt(IntroGroupKey); }
      set {
        Local.SetInt(IntroGroupKey, value);
        Local.Save();
      }
    }

    public string DeviceGuid {
      get {
        if (Local.IsExist(DeviceGuidKey))
          return Local.GetString(DeviceGuidKey);
        // Created on first read and saved, so the same value comes back until the prefs are
        // cleared.
        var deviceGuid = Guid.NewGuid().ToString();
        Local.SetString(DeviceGuidKey, deviceGuid);
        Local.Save();
        return deviceGuid;
      }
    }

    public bool CanUseKayako {
      get {
        // A missing key reads as 0, so the flag defaults to false.
        return Local.GetInt(CanUseKayakoKey) != 0;
      }
      private set {
        Local.SetInt(CanUseKayakoKey, value ? 1 : 0);
        Local.Save();
      }
    }

    public int KnownAcceptedInvitesCount {
      get { return !Local.IsExist(KnownAcceptedInvitesCountKey) ? 0 : Local.GetInt(KnownAcceptedInvitesCountKey); }
      set {
        Local.SetInt(KnownAcceptedInvitesCountKey, value);
        Local.Save();
      }
    }

    public void Update(SignInResultDto dto) {
      // GameServer must already be set; Features is rebuilt before its flag is copied into the
      // persisted CanUseKayako.
      GameServer.Update(dto);
      Features = new FeatureSettings(dto);
      LogService = LogServiceSettings.Create(dto);
      CanUseKayako = Features.CanUseKayako;
    }

    public string ToUserInfoString() {
      var appVersion = Device.VersionCode;
      // E.g. VersionCode "57" gives "vc57 "; an empty code stays empty.
      if (!string.IsNullOrEmpty(appVersion))
        appVersion = "vc" + appVersion + " ";

      // One or two dashes show how far the string got before data ran out.
      if (GameServer == null)
        return appVersion + " -";
      var gameCredentials = GameServer.Credentials;
      if (gameCredentials == null)
        return appVersion + " --";
      var cluster = GameServer.Cluster;
      // App version, then "v", client version, ":", the revision or "?", and the social id, e.g.
      // "vc57 v12:r5 um123".
      var s = string.Format("{3}v{0}:{1} {2}", gameCredentials.ClientVersion, SvnRev.ShortString ?? "?", gameCredentials.UserSocialId, appVersion);
      if (cluster == null)
        return s;
      var segments = GameServer.Segments;
      // Without a user id or segments only the cluster is added, e.g. " c03:en-US"; otherwise " 42
      // c03:s01:en-US", with ids padded to two digits.
      if (gameCredentials.UserId == 0 || segments == null)
        return string.Format("{0} c{1:00}:{2}", s, cluster.Id, cluster.Locale);
      return string.Format("{0} {1} c{2:00}:s{3:00}:{4}", s, gameCredentials.UserId, cluster.Id, segments.CurrentId, cluster.Locale);
    }

    public CultureInfo GetDeviceCulture() {
      if (AppModel.IsActive) {
        // While active the server locale wins, matched by prefix, and its two-letter code is saved
        // for later runs that are not active.
        var culture = LanguageHelper.GetCultureInfo(GameServer.Credentials.Locale);
        SaveLocale(culture);
        return culture;
      } else {
        // The saved value is a two-letter code such as "ru", which GetCultureInfo expands to
        // ru-RU.
        var localeName = Local.GetString(GameLocaleNameKey);
        if (string.IsNullOrEmpty(localeName)) {
          // Falls back to the device locale cut to two letters.
          localeName = Device != null ? Device.DeviceLocale : DeviceManager.GetLocale();
          if (!string.IsNullOrEmpty(localeName) && localeName.Length >= 2)
            localeName = localeName.Substring(0, 2);
        }
        return LanguageHelper.GetCultureInfo(localeName);
      }
    }

    public void SaveDeviceLocale(string locale) {
      AppModel.Settings.GameServer.Credentials.UpdateLocale(locale);
      CultureInfo culture;
      // The credentials are updated first; only the culture's two-letter code is stored.
      culture = new CultureInfo(locale);

      SaveLocale(culture);
    }

    private void SaveLocale(CultureInfo culture) {
      var id = culture.TwoLetterISOLanguageName;
      var prevLocale = Local.GetString(GameLocaleNameKey);
      // Writes only on change, which skips redundant saves.
      if (prevLocale != id) {
        Local.SetString(GameLocaleNameKey, id);
        Local.Save();
      }
    }

    public IEnumerable<Language> GetEnabledLanguages() {
      // Before the features are built, the static supported-language list decides.
      if (Features == null) {
        return LanguageHelper.GetEnabledLanguages();
      }
      var disabled = Features.DisabledLanguages;
      // An empty disabled list enables every language and ignores the static list.
      if (disabled == null || disabled.Length == 0) {
        return LanguageHelper.Languages;
      }
      // Disabled entries are locale strings compared case-sensitively with ToLocale, e.g. "ko-KR"
      // hides Korean.
      return LanguageHelper.Languages.Where(l => disabled.FirstOrDefault(dl => dl == LanguageHelper.ToLocale(l)) == null);
    }

    public LocalSettingState GetHdModeLocalState() {
      // Undefined means no choice was stored, so the allowed flag picks the default state; a
      // stored choice maps to TurnOn or TurnOff.
      if (HdModeEnabled == SettingState.Undefined)
        return HdModeAllowed == SettingState.Enabled ? LocalSettingState.Enabled : LocalSettingState.Disabled;
      else
        return HdModeEnabled == SettingState.Enabled ? LocalSettingState.TurnOn : LocalSettingState.TurnOff;
    }

    public LocalSettingState GetAnimationLocalState() {
      if (AnimationBlocked)
        return LocalSettingState.Disabled;
      // Until the setter has run once the state reports the default Enabled, even after the getter
      // stored Enabled.
      if (AnimationStateWasChanged == 0)
        return LocalSettingState.Enabled;
      return AnimationEnabled == SettingState.Enabled ? LocalSettingState.TurnOn : LocalSettingState.TurnOff;
    }

    public Dictionary<int, int> KnownPostsIds {
      get {
        var json = Local.GetString(KnownPostsIdsKey);
        // Deserialized afresh on each read, so changes to the returned dictionary persist only
        // when it is assigned back.
        return !string.IsNullOrEmpty(json) ? Json.JsonMain.FromJsonStr<Dictionary<int, int>>(json) : new Dictionary<int, int>();
      }
      set {
        // A null assignment is ignored and the stored value is kept.
        if (value == null)
          return;
        var json = Json.JsonMain.ToJsonStr(value);
        Local.SetString(KnownPostsIdsKey, json);
        Local.Save();
      }
    }
  }
}
