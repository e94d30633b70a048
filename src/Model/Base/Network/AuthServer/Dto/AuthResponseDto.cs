/*
 * Auth server reply body: a list of device auth actions, an optional failure with code and
 * message, and, in the generic form, a typed payload under "o".
 */
using Assets.Model.Base.Gameplay.Login;
using Json;

namespace Assets.Model.Base.Network.AuthServer.Dto
{
    public class AuthResponseDto
    {
        [Json("a")] public System.Collections.Generic.List<DeviceAuthAction> Actions;
        [Json("f")] public FailAuthExtResultDto Fail;
    }

    public class FailAuthExtResultDto
    {
        [Json("c")] public int Code;
        [Json("m")] public string Message;
    }

    public class AuthResponseDto<T> : AuthResponseDto
    {
        [Json("o")] public T Value;
    }
}
