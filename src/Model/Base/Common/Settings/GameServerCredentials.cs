/*
 * Holds the current user's game server identity, filled in two steps: the authenticate output
 * supplies the social id and the auth key and seed, and the sign-in result supplies locale, user
 * id, session and the latest client version. It also checks whether the running client is current,
 * and reads a numeric id back out of a social id string.
 */
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Login.Commands;
using AuthenticateCmd = Assets.Model.Base.Gameplay.Login.Commands.AuthenticateCmd;

namespace Assets.Model.Base.Common.Settings {
  public class GameServerCredentials {
    public const string UnityMobileIndex = "um";
    public const string FacebookUserIndex = "fb";
    public const string SocialIdFormat = "um{0}";

    public string UserSocialId;
    public string AuthKey;
    public string AuthSeed;
    public string ClientVersion;
    public string Locale;
    public long UserId;
    public string SessionId;
    public int LastClientVersion;

    public GameServerCredentials() {}

    public void Update(AuthenticateCmd.Output dto) {
      DeviceUser deviceUser = AppModel.Auth.GetCurrent();
      // The social id is "um" followed by the device user's credential id, e.g. id 123 gives
      // "um123".
      UserSocialId = string.Format(SocialIdFormat, deviceUser.Credentials.Id);
      AuthKey = dto.Success.GameAuthKey;
      AuthSeed = dto.Success.GameAuthSeed;
    }

    public void UpdateLocale(string locale) {
      Locale = locale;
    }

    public void Update(SignInResultDto dto) {
      Locale = dto.LocaleName;
      UserId = dto.User.Id;
      SessionId = dto.SessionId;
      LastClientVersion = dto.LastClientVersion;
    }

    public bool CurrentClientVersionIsLatest() {
      int currentVersion;
      // A ClientVersion that does not parse counts as latest; e.g. "41" against LastClientVersion
      // 42 returns false.
      return !int.TryParse(ClientVersion, out currentVersion) || currentVersion >= LastClientVersion;
    }

    public static long? TryGetSocialIdFromString(string socialId) {
      if (string.IsNullOrEmpty(socialId))
        return null;

      long id;
      // Drops as many leading characters as "um" has, without checking what they are, so "um123"
      // gives 123 and a non-numeric remainder gives null.
      return long.TryParse(socialId.Remove(0, UnityMobileIndex.Length), out id) ? id : (long?)null;
    }
  }
}
