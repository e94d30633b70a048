/*
 * Request body for auth server calls, serialized with one-letter JSON keys. It carries the app id,
 * locale, device auth state, current social logins and results of earlier device actions, and the
 * generic form adds a typed payload under "o".
 */
using Assets.Model.Base.Gameplay.Login;
using Json;

namespace Assets.Model.Base.Network.AuthServer.Dto
{
    public class AuthRequestDto
    {
        [Json("a")] public int AppId;
        [Json("l")] public string DeviceLocale;
        [Json("s")] public DeviceAuthState DeviceAuthState;

        [Json("f")] public FacebookCredentials CurrentLoggedFbUser;
        [Json("v")] public ViberCredentials CurrentLoggedViberUser;

        [Json("r")] public System.Collections.Generic.List<DeviceAuthActionResult> ActionResults;
    }

    public class AuthRequestDto<T> : AuthRequestDto
    {
        [Json("o")] public T Value;
    }
}
