/*
 * Builds share link settings from the JSON after the "swe:" sign-in parameter and keeps the
 * referral data from the sign-in result. Link picks a per-locale link for the current user, then
 * the "en-us" link, then the single default link. It appends the referral data while the app model
 * is active.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class ShareSettings {
  [Json.Json("l")]
  private string _link;

  [Json.Json("j")]
  private Dictionary<string, string> _links; // locale -> link

  [Json.Json("h")]
  private List<int> _windowsEnabled;

  [Json.JsonSkip]
  private string _referralData;

  public ShareSettings() {}
  public static ShareSettings Create(SignInResultDto dto) {
    var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("swe:"));
    if (parameter == null)
      return new ShareSettings();

    var colonIndex = parameter.IndexOf(':');
    var json = parameter.Substring(colonIndex + 1);
    var settings = Json.JsonMain.FromJsonStr<ShareSettings>(json);
    // Set after parsing, since the JSON reader skips this field.
    settings._referralData = dto.ReferralData;
    return settings;
  }

  [Json.JsonSkip]
  public string Link {
    get {
      // With no per-locale map the default link is returned without referral data.
      if (_links == null)
        return _link;

      string locale = null;

      if (AppModel.IsActive) {
        using (var user = AppModel.ReadUserOrUseCurrent())
          locale = user.GameSettings.LocaleName;
      }

      var url = GetLink(locale) ?? GetLink("en-us") ?? _link;

      return AppModel.IsActive && !string.IsNullOrEmpty(_referralData) ? url + _referralData : url;
    }
  }

  private string GetLink(string locale) {
    if (_links == null || locale == null)
      return null;

    string link;
    // Keys are looked up lower-cased, so the map must hold lower-case locales such as "en-us".
    _links.TryGetValue(locale.ToLower(), out link);
    return link;
  }

  public bool IsWindowEnabled(int window) {
    // No list means no window is enabled.
    return _windowsEnabled != null && _windowsEnabled.Contains(window);
  }
}

}
