/*
 * Selects how a stream is encoded: NoEncoding (0) or GZip (1).
 */
namespace Assets.Model.Base.Network.HttpServer.Utils {
    public enum StreamEncodingType {
        NoEncoding = 0,
        GZip       = 1
    }
}
