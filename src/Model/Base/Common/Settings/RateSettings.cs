/*
 * Reads a minimum rate level from the "min_rate_level" sign-in parameter; without the parameter
 * Enabled stays false.
 */
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class RateSettings {
  public bool Enabled;
  public int RateLevel;

  public RateSettings(SignInResultDto dto) {
    Enabled = false;
    string parameter = dto.SignInParameters.Find(x => x != null && x.StartsWith("min_rate_level"));
    if (parameter == null)
      return;

    Enabled = true;
    var tokens = parameter.Split(':');
    // Without a colon it stays enabled with level 0; a non-numeric level disables it.
    if (tokens.Length > 1) {
      if (!int.TryParse(tokens[1], out RateLevel))
        Enabled = false;
    }
  }
}

}
