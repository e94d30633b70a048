/*
 * The base command contract, which exposes only a string tag.
 */
namespace Assets.Model.Base.Network.GameServer.Utils {
    public interface ICmd {
        string Tag { get; }
    }
}
