// Stands in for the game servers' storage: the data file (Data/world.json) with the one player,
// the cluster, the bundle manifest, the sign-in template, the user, the static data and the
// default replies, keyed as the client's DTO classes read them. "{address}" in the file becomes
// this server's host:port, so the cluster and its segment point back here.
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class World
    {
        private readonly JsonObject _root;
        private readonly object _sync = new object();

        public World(string dataText, string address)
        {
            Address = address;
            _root = JsonNode.Parse(dataText.Replace("{address}", address), null,
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
        }

        /// <summary>host:port of this server, the one segment of the one cluster.</summary>
        public string Address { get; private set; }

        public JsonObject Player { get { return Get("player").AsObject(); } }

        public long PlayerId { get { return (long)Player["id"]; } }

        /// <summary>A fresh copy of the node at the top-level key, or null.</summary>
        public JsonNode Get(string key)
        {
            lock (_sync)
            {
                var node = _root[key];
                return node == null ? null : node.DeepClone();
            }
        }

        /// <summary>A fresh copy of table[method], or null when the table does not name it.</summary>
        public bool TryGetReply(string table, string method, out JsonNode reply)
        {
            lock (_sync)
            {
                reply = null;
                var node = _root[table] as JsonObject;
                if (node == null || !node.ContainsKey(method)) return false;
                var value = node[method];
                reply = value == null ? null : value.DeepClone();
                return true;
            }
        }

        /// <summary>Runs edit on the stored data itself (not a copy), under the lock.</summary>
        public T Edit<T>(Func<JsonObject, T> edit)
        {
            lock (_sync)
            {
                return edit(_root);
            }
        }

        /// <summary>The static data's SaleableInfo level info {p price, c seconds} of a type at a level (1 first), or null.</summary>
        public JsonObject LevelInfo(int typeId, int level)
        {
            JsonObject levelInfo = null;
            foreach (var type in Get("staticData")["sot"] as JsonArray)
            {
                var levels = type["i"] != null && (int)type["i"] == typeId && type["si"] != null ? type["si"]["lc"] as JsonArray : null;
                if (levels != null && level <= levels.Count) levelInfo = levels[level - 1] as JsonObject;
            }
            return levelInfo;
        }

        public static string Now()
        {
            return Time(DateTime.UtcNow);
        }

        /// <summary>A UTC time as the client's JSON reads it.</summary>
        public static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        /// <summary>Whether a stored UTC time (as the client's JSON reads it) has come.</summary>
        public static bool Passed(JsonNode time)
        {
            return DateTime.Parse((string)time).ToUniversalTime() <= DateTime.UtcNow;
        }

        /// <summary>The number of the sign-in setting "name:value" (signIn z); 0 when the data has none.</summary>
        public static double Setting(JsonObject root, string name)
        {
            var entry = root["signIn"]["z"].AsArray().Select(z => (string)z).FirstOrDefault(z => z.StartsWith(name));
            return entry == null ? 0 : double.Parse(entry.Substring(name.Length), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A number node's value, whatever numeric type it was made from (a node the stand-in's own edits made from an int casts to int only).</summary>
        public static double Number(JsonNode node)
        {
            return double.Parse(node.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A number node as a parsed one (which any numeric cast reads, as the data file's numbers).</summary>
        public static JsonNode Num(double value)
        {
            return JsonNode.Parse(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Adds the amount's resources (Resources {g, m, u, t, c, i}) times the factor to the stored ones, none below nothing.</summary>
        public static void AddResources(JsonNode resources, JsonNode amount, double factor)
        {
            if (amount == null) return;
            foreach (var pair in amount.AsObject())
            {
                var held = resources[pair.Key] == null ? 0 : Number(resources[pair.Key]);
                resources[pair.Key] = Num(Math.Max(0, held + Number(pair.Value) * factor));
            }
        }

        /// <summary>The stored user's next revision (g r) after the request's known one, as the user reply carries it (GameMethods.UserReply).</summary>
        public static void Revise(JsonObject root, JsonObject request)
        {
            var data = root["user"]["g"];
            var known = request == null || request["r"] == null ? 0 : (long)request["r"];
            data["r"] = Math.Max(known, data["r"] == null ? 0 : (long)Number(data["r"])) + 1;
        }

        public static string Fault(int code, string message)
        {
            return "e" + new JsonObject { ["c"] = code, ["m"] = message }.ToJsonString();
        }
    }
}
