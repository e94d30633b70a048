/*
 * The minimal contract for an HTTP command: it can be executed and aborted.
 */
namespace Assets.Model.Base.Network.HttpServer {
    public interface IHttpCmd {
        void Execute();
        void Abort();
    }
}
