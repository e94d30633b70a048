// Stands in for the game's auth server (and the tracker, which the client reaches at the same
// URL): the extended protocol (request AuthRequestDto {a,l,s,f,v,r,o}, reply AuthResponseDto
// {a actions, f fail, o value}), the plain protocol (the input and the output as JSON), and the
// bundle manifest. Replies are not signed; a fault is "e" + FaultDto {c,m}.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class AuthMethods
    {
        // DeviceAuthActionType values.
        private const int ReplaceClusterBlock = 1;
        private const int ReplaceClusterConnectionData = 2;
        private const int SetCurrentCluster = 10;
        private const int SaveState = 200;

        public static string Handle(World world, string method, string body)
        {
            if (method == "GetBundlesManifest")
            {
                return GetBundlesManifest(world, Parse(body));
            }

            JsonNode value;
            if (world.TryGetReply("authExt", method, out value))
            {
                var request = Parse(body);
                var actions = new JsonArray();
                if (method == "AuthenticateExtended")
                {
                    value = Authenticate(world, request, actions);
                }
                else if (method == "GetClustersInfo")
                {
                    actions.Add(Action(ReplaceClusterConnectionData, "n", ConnectionData(world)));
                }
                else if (method == "AddViberInvitation")
                {
                    // AddViberInvitation.Output {n}: the next invitation is allowed a day later.
                    value = new JsonObject { ["n"] = World.Time(System.DateTime.UtcNow.AddDays(1)) };
                }
                return new JsonObject { ["a"] = actions, ["f"] = null, ["o"] = value }.ToJsonString();
            }

            if (world.TryGetReply("authPlain", method, out value))
            {
                return value == null ? "null" : value.ToJsonString();
            }

            return World.Fault(-1, "Method " + method + " is not served by the stand-in");
        }

        /// <summary>ManifestDto {d device info, m serialized manifest or null when the known hash matches, h hash}.</summary>
        private static string GetBundlesManifest(World world, JsonObject request)
        {
            var manifest = world.Get("manifest").ToJsonString();
            var hash = Signing.Md5(manifest);
            var knownHash = request != null && request["k"] != null ? (string)request["k"] : null;
            return new JsonObject
            {
                ["d"] = new JsonObject { ["s"] = string.Empty },
                ["m"] = knownHash == hash ? null : manifest,
                ["h"] = hash
            }.ToJsonString();
        }

        /// <summary>
        /// Puts the player into the device's block of the one cluster (unless the device already
        /// holds a user there), makes that cluster current and saves the state; the value is an
        /// AuthenticateExtResultSuccessDto with the player's social data and game keys.
        /// </summary>
        private static JsonNode Authenticate(World world, JsonObject request, JsonArray actions)
        {
            var player = world.Player;
            var cluster = world.Get("cluster").AsObject();
            var clusterId = (int)cluster["i"];

            if (HasUser(request, clusterId))
            {
                actions.Add(Action(ReplaceClusterConnectionData, "n", ConnectionData(world)));
            }
            else
            {
                var credentials = new JsonObject { ["i"] = world.PlayerId, ["a"] = (string)player["deviceKey"] };
                var block = new JsonObject
                {
                    ["g"] = new JsonObject { ["c"] = credentials },
                    ["h"] = Signing.Md5(cluster.ToJsonString()),
                    ["c"] = cluster
                };
                actions.Add(Action(ReplaceClusterBlock, "r", new JsonObject { ["c"] = clusterId, ["u"] = block }));
            }
            actions.Add(Action(SetCurrentCluster, "c", new JsonObject { ["c"] = clusterId }));
            actions.Add(new JsonObject { ["t"] = SaveState });

            return new JsonObject
            {
                ["s"] = new JsonObject
                {
                    ["sd"] = new JsonObject
                    {
                        ["i"] = "um" + world.PlayerId,
                        ["n"] = (string)player["name"],
                        ["l"] = (string)player["locale"]
                    },
                    ["a"] = (string)player["gameAuthKey"],
                    ["s"] = (string)player["gameAuthSeed"]
                }
            };
        }

        private static bool HasUser(JsonObject request, int clusterId)
        {
            var state = request == null ? null : request["s"] as JsonObject;
            var blocks = state == null ? null : state["u"] as JsonObject;
            var block = blocks == null ? null : blocks[clusterId.ToString()] as JsonObject;
            if (block == null) return false;
            foreach (var key in new[] { "g", "n" })
            {
                var user = block[key] as JsonObject;
                if (user != null && user["c"] is JsonObject) return true;
            }
            return false;
        }

        private static JsonObject ConnectionData(World world)
        {
            var cluster = world.Get("cluster").AsObject();
            return new JsonObject { ["h"] = Signing.Md5(cluster.ToJsonString()), ["d"] = cluster };
        }

        private static JsonObject Action(int type, string key, JsonNode parameters)
        {
            return new JsonObject { ["t"] = type, [key] = parameters };
        }

        internal static JsonObject Parse(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) return null;
            return JsonNode.Parse(body) as JsonObject;
        }
    }
}
