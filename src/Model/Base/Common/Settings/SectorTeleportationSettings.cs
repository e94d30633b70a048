/*
 * Builds sector teleportation settings from the JSON after the "st:" sign-in parameter, mapping
 * short keys to the enabled flag, the inactivity timeout and two delays in days. Without the
 * parameter every field keeps its default, so Enabled is false.
 */
using System;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class SectorTeleportationSettings {
  [Json.Json("e")]
  public bool Enabled;

  [Json.Json("d")]
  public double InactiveDaysTimeout;

  [Json.Json("r")]
  public double RegularTeleportationDelayDays;

  [Json.Json("n")]
  public double RandomTeleportationDelayDays;

  public static SectorTeleportationSettings Create(SignInResultDto dto) {
    var st = dto.SignInParameters.Find(p => p != null && p.StartsWith("st:"));
    if (st == null)
      return new SectorTeleportationSettings();

    var i = st.IndexOf(':');
    var str = st.Substring(i + 1);
    return Json.JsonMain.FromJsonStr<SectorTeleportationSettings>(str);
  }
}

}
