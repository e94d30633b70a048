/*
 * Decides whether troop auto-hide applies to a user, using date intervals read from the
 * "autohide_settings" sign-in JSON.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {
  public class ShopSettings {
    private readonly  List<AutoHideTroopsSettingInterval> _autohideTroopsSettings;

    public ShopSettings(SignInResultDto dto) {
      var settingsStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("autohide_settings"));
      if (settingsStr == null) {
        // An empty list makes every check return false.
        _autohideTroopsSettings = new List<AutoHideTroopsSettingInterval>();
        return;
      }
      var i = settingsStr.IndexOf(':');
      var str = settingsStr.Substring(i + 1);
      _autohideTroopsSettings = Json.JsonMain.FromJsonStr<List<AutoHideTroopsSettingInterval>>(str);
    }

    public bool IsAutohideTroopsEnabled(UserReadContext user) {
      var regTime = user.Experience.RegistratinTime;
      // The first interval whose bounds strictly contain the registration time wins; a time equal
      // to a bound matches neither side.
      var interval = _autohideTroopsSettings.Find(i => i.StartDate < regTime && i.EndDate > regTime);
      if (interval == null)
        return false;
      if (interval.Enabled)
        return true;
      // The A/B variant applies only to users with even ids, e.g. id 42 yes and 43 no.
      if (interval.AbTestEnabled && user.Id % 2 == 0)
        return true;
      return false;
    }

    private class AutoHideTroopsSettingInterval {
      [Json.Json("e")] public bool Enabled;
      [Json.Json("a")] public bool AbTestEnabled;
      [Json.Json("s")] public DateTime StartDate;
      [Json.Json("g")] public DateTime EndDate;
    }
  }
}
