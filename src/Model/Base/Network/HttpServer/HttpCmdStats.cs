/*
 * Keeps process-wide counters of total requests, failed requests and response length in static
 * long fields.
 */
namespace Assets.Model.Base.Network.HttpServer {
    public static class HttpCmdStats {
        public static long RequestTotal;
        public static long RequestFailed;
        public static long ResponseLength;
    }
}
