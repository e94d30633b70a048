/*
 * Reads the "local_storage" sign-in parameter, laid out as "name:factor;minutes", into a storage
 * factor and a minimum collection interval.
 */
using System.Globalization;
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class LocalStorageSettings {
  public bool Enabled;
  public double LocalStorageFactor;
  public double MinimumCollectionIntervalMinutes;

  public LocalStorageSettings(SignInResultDto dto) {
    Enabled = false;
    string parameter = dto.SignInParameters.Find(x => x != null && x.StartsWith("local_storage"));
    if (parameter == null)
      return;
    // E.g. "local_storage:1.5;30" gives factor 1.5 and 30 minutes; a malformed value throws from
    // the constructor rather than leaving Enabled false.
    var segments = parameter.Split(':')[1].Split(';');
    LocalStorageFactor = float.Parse(segments[0], CultureInfo.InvariantCulture);
    MinimumCollectionIntervalMinutes = int.Parse(segments[1], CultureInfo.InvariantCulture);
    Enabled = true;
  }
}

}
