/*
 * Turns on external message storage when a sign-in parameter equals "external_messages" exactly.
 */
using Assets.Model.Base.Gameplay.Login;

namespace Assets.Model.Base.Common.Settings {

public class MessagesSettings {
  public readonly bool ExternalStorageEnabled;

  public MessagesSettings(SignInResultDto dto) {
    ExternalStorageEnabled = dto.SignInParameters.Contains("external_messages");
  }
}

}
