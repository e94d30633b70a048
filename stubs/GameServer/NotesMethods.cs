// Stands in for the game server's note lookup "UserNoteManager.GetNotes" (GetNotesCmd.Input {u user
// ids, a alliance ids, l location ids, o with occupants, w with alliance owners, m with all matching
// alliances}): answers GetNotesCmd.Output {u user notes, a alliance notes, l location notes} with the
// notes of the requested alliances of the data file's "alliances" list and of the requested
// locations of its "locations" list (e.g. the towers an alliance holds, which AllianceWrapper.LoadNotes
// asks for); the stand-in knows no other players' notes.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class NotesMethods
    {
        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            if (method != "UserNoteManager.GetNotes") return false;
            var allianceIds = Ids(request, "a");
            var locationIds = Ids(request, "l");
            var alliances = world.Get("alliances") as JsonArray ?? new JsonArray();
            var locations = world.Get("locations") as JsonArray ?? new JsonArray();
            reply = world.Edit(root =>
            {
                // The alliances the player created live in the stored list, not in the data file's copy.
                var stored = root["alliances"] as JsonArray ?? alliances;
                return new JsonObject
                {
                    ["u"] = new JsonArray(),
                    ["a"] = new JsonArray(stored.Where(a => a != null && allianceIds.Contains((long)a["n"]["i"]))
                        .Select(a => a["n"].DeepClone()).ToArray()),
                    ["l"] = new JsonArray(locations.Where(l => l != null && locationIds.Contains((long)l["i"]))
                        .Select(l => (JsonNode)Note(l)).ToArray())
                }.ToJsonString();
            });
            return true;
        }

        /// <summary>LocationNote {i, g segment, h, v revision, m map position, a name, o occupant user, c occupant alliance, d occupied since, f, t tower info {l level}}.</summary>
        private static JsonObject Note(JsonNode location)
        {
            var data = location["g"];
            var tower = data["td"];
            return new JsonObject
            {
                ["i"] = location["i"].DeepClone(), ["g"] = 0, ["h"] = 0,
                ["v"] = data["r"] == null ? 0 : data["r"].DeepClone(),
                ["m"] = data["m"] == null ? null : data["m"].DeepClone(),
                ["a"] = data["n"] == null ? null : data["n"].DeepClone(),
                ["o"] = data["o"] == null ? null : data["o"].DeepClone(),
                ["c"] = data["c"] == null ? null : data["c"].DeepClone(),
                ["d"] = data["d"] == null ? null : data["d"].DeepClone(),
                ["f"] = data["f"] == null ? false : data["f"].DeepClone(),
                ["t"] = tower == null ? null : new JsonObject { ["l"] = tower["l"] == null ? 1 : tower["l"].DeepClone() }
            };
        }

        private static System.Collections.Generic.HashSet<long> Ids(JsonObject request, string key)
        {
            var ids = request == null ? null : request[key] as JsonArray;
            return ids == null ? new System.Collections.Generic.HashSet<long>()
                : new System.Collections.Generic.HashSet<long>(ids.Where(i => i != null).Select(i => (long)i));
        }
    }
}
