// Stands in for the game's auth server and game (segment) server, which are not rebuilt: one
// HttpListener on 127.0.0.1 answers both. Usage: GameServer [port] [data file]; the port defaults
// to 5080 (the one src/Resources/Config/BuildSettings.json names), the data file to Data/world.json.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var dataPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Data", "world.json");
            var world = new World(File.ReadAllText(dataPath), "127.0.0.1:" + port);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("GameServer stand-in listening on http://127.0.0.1:" + port + "/ (data: " + dataPath + ")");

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(world, context));
            }
        }

        private static void Handle(World world, HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var isGame = request.Url.AbsolutePath.EndsWith("/segment.ashx", StringComparison.OrdinalIgnoreCase);
                var method = request.Headers["server-method"] ?? request.QueryString["method"];
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                if (body.Length == 0 && request.QueryString["data"] != null)
                {
                    body = request.QueryString["data"];
                }

                if (method == null)
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }

                string reply;
                if (isGame)
                {
                    var userId = request.Headers["signin-userId"] ?? request.QueryString["uid"];
                    var authKey = request.Headers["signin-authKey"] ?? request.QueryString["auth"];
                    reply = Signing.Sign(GameMethods.Handle(world, method, body), method + userId + authKey);
                }
                else
                {
                    reply = AuthMethods.Handle(world, method, body);
                }
                Console.WriteLine((isGame ? "[G] " : "[A] ") + method + " -> " + Math.Min(reply.Length, 999999) + " chars");
                Write(request, response, reply);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e);
                response.StatusCode = 500;
                response.Close();
            }
        }

        /// <summary>UTF-8 text, gzipped when the client accepts it (the client unzips by hand).</summary>
        private static void Write(HttpListenerRequest request, HttpListenerResponse response, string reply)
        {
            var data = Encoding.UTF8.GetBytes(reply);
            var acceptEncoding = request.Headers["Accept-Encoding"] ?? string.Empty;
            if (acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                using (var buffer = new MemoryStream())
                {
                    using (var gzip = new GZipStream(buffer, CompressionMode.Compress, true))
                    {
                        gzip.Write(data, 0, data.Length);
                    }
                    data = buffer.ToArray();
                }
                response.AddHeader("Content-Encoding", "gzip");
            }
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}
