// Stands in for the game server's note lookups, answered from the stored data (the player, the data file's
// "otherUsers", "alliances" and "locations"):
// - "UserNoteManager.GetNotes" (GetNotesCmd.Input {u user ids, a alliance ids, l location ids, o with occupants,
//   w with alliance owners, m with all matching alliances}) answers GetNotesCmd.Output {u user notes, a alliance
//   notes, l location notes} with the notes of the requested users, alliances and locations (e.g. the towers an
//   alliance holds, which AllianceWrapper.LoadNotes asks for, or the members of an alliance);
// - "GetUserNotes" (UserGetNotesCmd.Input {u user ids, s social ids}) answers UserGetNotesCmd.Output {z notes}
//   with the notes of the requested players, the player among them;
// - "GetLocationPosition" (GetLocationPositionCmd.Input {n tower number: the tower's location id}) answers
//   GetLocationPositionCmd.Output {x, y} with that tower's map position, and nothing (null) for an unknown one.
// SignIn2 carries the notes of the players the player's data names (KnownNotes), as it does the alliances' notes.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class NotesMethods
    {
        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            switch (method)
            {
                case "UserNoteManager.GetNotes":
                    var userIds = Ids(request, "u");
                    var allianceIds = Ids(request, "a");
                    var locationIds = Ids(request, "l");
                    reply = world.Edit(root => new JsonObject
                    {
                        ["u"] = new JsonArray(UserNotes(root).Where(n => userIds.Contains((long)n["i"])).ToArray()),
                        ["a"] = new JsonArray(Stored(root, "alliances").Where(a => a != null && allianceIds.Contains((long)a["n"]["i"]))
                            .Select(a => a["n"].DeepClone()).ToArray()),
                        ["l"] = new JsonArray(Stored(root, "locations").Where(l => l != null && locationIds.Contains((long)l["i"]))
                            .Select(l => (JsonNode)Note(l)).ToArray())
                    }.ToJsonString());
                    return true;
                case "GetUserNotes":
                    var ids = Ids(request, "u");
                    var socialIds = request == null || !(request["s"] is JsonArray) ? new HashSet<string>()
                        : new HashSet<string>(request["s"].AsArray().Where(i => i != null).Select(i => (string)i));
                    reply = world.Edit(root => new JsonObject
                    {
                        ["z"] = new JsonArray(UserNotes(root).Where(n => ids.Contains((long)n["i"]) || socialIds.Contains((string)n["s"])).ToArray())
                    }.ToJsonString());
                    return true;
                case "GetLocationPosition":
                    var number = request == null || request["n"] == null ? 0 : (long)request["n"];
                    reply = world.Edit(root =>
                    {
                        var tower = Stored(root, "locations").FirstOrDefault(l => l != null && (long)l["i"] == number && l["g"]["td"] != null);
                        return tower == null ? "null" : tower["g"]["m"].ToJsonString();
                    });
                    return true;
            }
            return false;
        }

        /// <summary>The notes of the player and of every other player the stored data holds.</summary>
        public static List<JsonNode> UserNotes(JsonObject root)
        {
            var notes = new List<JsonNode> { UserNote((long)root["player"]["id"], root["user"]["g"]) };
            var others = root["otherUsers"] as JsonObject;
            if (others != null)
            {
                foreach (var other in others) notes.Add(UserNote(long.Parse(other.Key), other.Value));
            }
            return notes;
        }

        /// <summary>
        /// UserNote {i, g segment, v revision, s social id, r registered, l level, a sector name, u avatar, m map
        /// position, ms map state, x alliance, y rank} from a player's game data.
        /// </summary>
        public static JsonObject UserNote(long id, JsonNode gameData)
        {
            var note = new JsonObject
            {
                ["i"] = id, ["g"] = 0, ["v"] = Copy(gameData["r"]) ?? 0, ["s"] = "um" + id,
                ["r"] = gameData["cd"] == null ? null : Copy(gameData["cd"]["r"]),
                ["l"] = gameData["a"] == null ? 0 : Copy(gameData["a"]["l"]) ?? 0,
                ["a"] = gameData["sd"] == null ? null : Copy(gameData["sd"]["i"]),
                ["u"] = gameData["sd"] == null ? null : Copy(gameData["sd"]["a"]),
                ["m"] = Copy(gameData["map"]),
                ["ms"] = Copy(gameData["ms"]) ?? 0
            };
            var alliance = gameData["aa"];
            if (alliance != null && alliance["i"] != null && alliance["i"].GetValueKind() == JsonValueKind.Number)
            {
                note["x"] = Copy(alliance["i"]);
                note["y"] = Copy(alliance["r"]);
            }
            return note;
        }

        /// <summary>
        /// LocationNote {i, g segment, h, v revision, m map position, a name, o occupant user, c occupant alliance,
        /// d occupied since, f, n mine info {t type, e resource, r total, f found, l days to live, b limit, d delay
        /// hours}, t tower info {l level}} from a stored location.
        /// </summary>
        public static JsonObject Note(JsonNode location)
        {
            var data = location["g"];
            var tower = data["td"];
            var mine = data["md"];
            var note = new JsonObject
            {
                ["i"] = location["i"].DeepClone(), ["g"] = 0, ["h"] = 0,
                ["v"] = Copy(data["r"]) ?? 0,
                ["m"] = Copy(data["m"]),
                ["a"] = Copy(data["n"]),
                ["o"] = Copy(data["o"]),
                ["c"] = Copy(data["c"]),
                ["d"] = Copy(data["d"]),
                ["f"] = Copy(data["f"]) ?? false
            };
            if (tower != null) note["t"] = new JsonObject { ["l"] = Copy(tower["l"]) ?? 1 };
            if (mine != null)
            {
                note["n"] = new JsonObject
                {
                    ["t"] = Copy(mine["t"]), ["e"] = Copy(mine["h"]), ["r"] = Copy(mine["r"]), ["f"] = Copy(mine["f"]),
                    ["l"] = Copy(mine["l"]), ["b"] = Copy(mine["b"]), ["d"] = Copy(mine["d"])
                };
            }
            return note;
        }

        /// <summary>
        /// The notes of the other players the player's data names (ku: u favourites, k known users; id: a, r invitations;
        /// md: the messages' senders and addressees), which SignIn2 hands on (SignInResultDto o) for the client's note store.
        /// </summary>
        public static JsonArray KnownNotes(JsonObject root)
        {
            var data = root["user"]["g"];
            var named = new List<JsonNode>();
            if (data["ku"] != null) named.AddRange((data["ku"]["u"] as JsonArray ?? new JsonArray()).Concat((data["ku"]["k"] as JsonArray ?? new JsonArray()).Select(k => k?["u"])));
            if (data["id"] != null) named.AddRange(new[] { "a", "r" }.SelectMany(k => data["id"][k] as JsonArray ?? new JsonArray()).Select(i => i?["u"]));
            if (data["md"] != null) named.AddRange((data["md"]["m"] as JsonArray ?? new JsonArray()).SelectMany(m => new[] { m?["b"]?["f"], m?["b"]?["o"] }));
            var ids = new HashSet<long>(named.Where(n => n != null).Select(n => long.Parse(n.ToJsonString())));
            ids.Remove((long)root["player"]["id"]);
            return new JsonArray(UserNotes(root).Where(n => ids.Contains((long)n["i"])).ToArray());
        }

        /// <summary>The stored list at the top-level key (the data file's, kept in memory for the run).</summary>
        public static IEnumerable<JsonNode> Stored(JsonObject root, string key)
        {
            return root[key] as JsonArray ?? new JsonArray();
        }

        private static JsonNode Copy(JsonNode node)
        {
            return node == null ? null : node.DeepClone();
        }

        private static HashSet<long> Ids(JsonObject request, string key)
        {
            var ids = request == null ? null : request[key] as JsonArray;
            return ids == null ? new HashSet<long>() : new HashSet<long>(ids.Where(i => i != null).Select(i => (long)i));
        }
    }
}
