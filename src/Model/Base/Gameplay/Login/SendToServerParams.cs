/*
 * Opaque data string to be sent to the server.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class SendToServerParams
    {
        [Json("d")]
        public string Data;
    }
}
