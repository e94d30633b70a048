/*
 * Reads two technology flags from exact matches in the sign-in parameters: research acceleration
 * disabled and a double research queue.
 */
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class TechnologySettings {
  public readonly bool TechnologyResearchAccelerationDisabled;
  public readonly bool TechnologyDoubleQueueEnabled;

  public TechnologySettings(SignInResultDto dto) {
    TechnologyResearchAccelerationDisabled = dto.SignInParameters.Contains("research_technology_acceleration_disabled");
    TechnologyDoubleQueueEnabled = dto.SignInParameters.Contains("technology_double_queue_enabled");
  }
}

}
