/*
 * Ties an auth command to its request and response objects, on top of ICmd's tag.
 */
using Assets.Model.Base.Network.GameServer.Utils;

namespace Assets.Model.Base.Network.AuthServer {
    public interface IAuthCmd : ICmd {
        AuthRequest Request { get; }
        AuthResponse Response { get; }
    }
}
