// Stands in for the game server's alliances: the alliances the data file lists ("alliances": each
// {n note, v rating value, p rating position, d game data}) and the ones the player creates, kept in
// memory for the server's run. CreateAlliance records a new alliance with the player as its leader
// and sets the player's alliance id and rank in the user data ("aa": i, r, j), so a later sign-in
// or user visit carries it; GetAlliance, VisitAlliance and GetAllianceNotes answer from the records,
// Alliance.FindAppropriateAlliances lists the alliances the player is not in, Alliance.AddRequest
// admits the player to an alliance that takes new members (or records a request), and every method of
// the "gameAlliance" table answers with the player's alliance (n name, d game data) beside its value.
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class AllianceMethods
    {
        private const long RefreshTimeoutMs = 30000;
        private const long RefreshUserNoteTimeoutMs = 60000;
        private const int LeaderRank = 10;
        private const int RecruitRank = 80;
        private const int DefaultMembersLimit = 20;
        private const int NotEnoughResourcesError = 5;
        private const int AlreadyInAllianceError = 3001;
        private const int InvalidNameError = 3014;

        public static bool TryHandle(World world, string method, string body, JsonObject request, out string reply)
        {
            reply = null;
            JsonNode value;
            switch (method)
            {
                case "CreateAlliance":
                    reply = world.Edit(root => Create(root, world.PlayerId, request));
                    return true;
                case "GetAlliance":
                case "VisitAlliance":
                    var id = BodyId(body);
                    reply = world.Edit(root =>
                    {
                        var alliance = Find(root, id);
                        return alliance == null ? null : (method == "GetAlliance" ? GetReply(alliance) : VisitReply(alliance)).ToJsonString();
                    });
                    return reply != null;
                case "GetAllianceNotes":
                    var ids = request == null ? null : request["a"] as JsonArray;
                    reply = world.Edit(root => new JsonArray(Alliances(root)
                        .Where(a => ids != null && ids.Any(i => i != null && (long)i == Id(a)))
                        .Select(a => a["n"].DeepClone()).ToArray())).ToJsonString();
                    return true;
                case "Alliance.FindAppropriateAlliances":
                    reply = world.Edit(root => Appropriate(root)).ToJsonString();
                    return true;
                case "Alliance.AddRequest":
                    reply = world.Edit(root => AddRequest(root, world.PlayerId, request));
                    return true;
            }
            if (world.TryGetReply("gameAlliance", method, out value))
            {
                reply = world.Edit(root =>
                {
                    var alliance = Find(root, PlayerAllianceId(root));
                    if (alliance == null) return null;
                    return new JsonObject
                    {
                        ["e"] = RefreshTimeoutMs,
                        ["f"] = RefreshUserNoteTimeoutMs,
                        ["n"] = alliance["n"]["n"].DeepClone(),
                        ["d"] = alliance["d"].DeepClone(),
                        ["o"] = value
                    }.ToJsonString();
                });
                return reply != null;
            }
            return false;
        }

        /// <summary>
        /// CreateAllianceCmd: input o {n name, s short name, f flag}; output o {i id, n note}, in a
        /// ResponseDto with the next revision and a normalization time and no user data (a partial
        /// refresh), so the client applies the change itself (CreateAllianceCmd.Edit).
        /// </summary>
        private static string Create(JsonObject root, long playerId, JsonObject request)
        {
            var input = request == null ? null : request["o"] as JsonObject;
            var name = input == null || input["n"] == null ? string.Empty : ((string)input["n"]).Trim();
            var shortName = input == null || input["s"] == null ? string.Empty : ((string)input["s"]).Trim();
            var flag = input == null || input["f"] == null ? string.Empty : (string)input["f"];
            if (PlayerAllianceId(root) != null) return World.Fault(AlreadyInAllianceError, "User is already in alliance");
            if (name.Length == 0 || shortName.Length == 0 || shortName.Length > 3) return World.Fault(InvalidNameError, "Invalid alliance name");
            // The price (static alliance data p, gold) is taken from the player's resources (a.r.g).
            var staticAlliance = root["staticData"]["yd"];
            var price = staticAlliance == null || staticAlliance["p"] == null ? 0 : (long)staticAlliance["p"];
            var resources = root["user"]["g"]["a"]["r"].AsObject();
            var gold = resources["g"] == null ? 0 : (long)resources["g"];
            if (gold < price) return World.Fault(NotEnoughResourcesError, "Not enough gold money to create alliance");
            resources["g"] = gold - price;
            var now = World.Now();
            var list = Alliances(root);
            var id = list.Select(Id).DefaultIfEmpty(5000).Max() + 1;
            var map = root["user"]["g"]["map"];

            var note = new JsonObject
            {
                ["i"] = id, ["n"] = name, ["s"] = shortName, ["f"] = flag, ["m"] = 1, ["l"] = null, ["g"] = 0,
                ["a"] = new JsonObject { ["e"] = false, ["w"] = false, ["u"] = 0 },
                ["o"] = playerId, ["c"] = new JsonArray()
            };
            var member = new JsonObject
            {
                ["u"] = playerId, ["r"] = LeaderRank, ["c"] = true, ["d"] = true,
                ["s"] = new JsonObject { ["d"] = now, ["s"] = 0 },
                ["l"] = now, ["j"] = now, ["m"] = map == null ? null : map.DeepClone(),
                ["w"] = now, ["z"] = PlainTroopsStats()
            };
            var gameData = new JsonObject
            {
                ["r"] = 1, ["d"] = false, ["c"] = false, ["b"] = now,
                ["a"] = new JsonObject { ["s"] = shortName, ["d"] = string.Empty, ["e"] = string.Empty, ["f"] = flag },
                ["m"] = new JsonObject
                {
                    ["m"] = new JsonArray(member), ["l"] = staticAlliance == null || staticAlliance["c"] == null ? DefaultMembersLimit : (int)staticAlliance["c"], ["n"] = true, ["r"] = null,
                    ["c"] = new JsonArray(), ["i"] = new JsonArray(), ["d"] = new JsonObject()
                },
                ["x"] = new JsonObject { ["s"] = new JsonArray() },
                ["w"] = new JsonObject { ["k"] = new JsonArray(), ["r"] = new JsonArray() },
                ["t"] = new JsonObject
                {
                    ["t"] = new JsonArray(), ["s"] = new JsonObject(), ["l"] = new JsonObject(),
                    ["p"] = new JsonArray(), ["ts"] = new JsonArray()
                },
                ["h"] = new JsonObject { ["l"] = false, ["a"] = new JsonArray(), ["lc"] = now },
                ["n"] = new JsonObject { ["e"] = false, ["w"] = false, ["u"] = 0 },
                ["k"] = new JsonObject { ["c"] = 1, ["m"] = new JsonArray() },
                ["q"] = new JsonObject { ["r"] = new JsonObject() }
            };
            list.Add(new JsonObject { ["n"] = note, ["v"] = 0, ["p"] = 0, ["d"] = gameData });

            var allianceData = root["user"]["g"]["aa"] as JsonObject;
            if (allianceData == null) root["user"]["g"]["aa"] = allianceData = new JsonObject();
            allianceData["i"] = id;
            allianceData["r"] = LeaderRank;
            allianceData["j"] = now;
            var revision = (request != null && request["r"] != null ? (long)request["r"] : 0) + 1;
            root["user"]["g"]["r"] = revision;

            return new JsonObject
            {
                ["e"] = RefreshTimeoutMs,
                ["f"] = RefreshUserNoteTimeoutMs,
                ["v"] = revision,
                ["n"] = now,
                ["t"] = now,
                ["o"] = new JsonObject { ["i"] = id, ["n"] = note.DeepClone() }
            }.ToJsonString();
        }

        /// <summary>
        /// AddAllianceRequestCmd: input {a alliance id}; output {r request, m membership}. An alliance
        /// that takes new members (membership n) and has a free place admits the player at once as a
        /// recruit (the rank the client gives itself on m): the player joins its members and the
        /// user data's "aa" names it; any other alliance gets a pending request (r {i, d}), kept in the
        /// user's requests (aa.a).
        /// </summary>
        private static string AddRequest(JsonObject root, long playerId, JsonObject request)
        {
            var id = request == null || request["a"] == null ? (long?)null : (long)request["a"];
            var alliance = Find(root, id);
            if (alliance == null) return World.Fault(-1, "No alliance " + id);
            if (PlayerAllianceId(root) != null) return World.Fault(AlreadyInAllianceError, "User is already in alliance");
            var now = World.Now();
            var membership = alliance["d"]["m"];
            var open = membership["n"] != null && (bool)membership["n"];
            var allianceData = root["user"]["g"]["aa"] as JsonObject;
            if (allianceData == null) root["user"]["g"]["aa"] = allianceData = new JsonObject();
            if (!open || Vacancies(alliance) == 0)
            {
                // The user's requests (aa.a) keep the pending one.
                var pending = new JsonObject { ["i"] = id.Value, ["d"] = now };
                var requests = allianceData["a"] as JsonArray;
                if (requests == null) allianceData["a"] = requests = new JsonArray();
                requests.Add(pending.DeepClone());
                return new JsonObject { ["r"] = pending, ["m"] = null }.ToJsonString();
            }
            var map = root["user"]["g"]["map"];
            var member = new JsonObject
            {
                ["u"] = playerId, ["r"] = RecruitRank, ["c"] = false, ["d"] = false,
                ["s"] = new JsonObject { ["d"] = now, ["s"] = 0 },
                ["l"] = now, ["j"] = now, ["m"] = map == null ? null : map.DeepClone(),
                ["w"] = now, ["z"] = PlainTroopsStats()
            };
            membership["m"].AsArray().Add(member);
            alliance["n"]["m"] = membership["m"].AsArray().Count;
            allianceData["i"] = id.Value;
            allianceData["r"] = RecruitRank;
            allianceData["j"] = now;
            return new JsonObject { ["r"] = null, ["m"] = member.DeepClone() }.ToJsonString();
        }

        /// <summary>
        /// A member's troop statistics (AllianceUserTroopsStats {a attack, d defence, i intelligence,
        /// s attacking intelligence}, each by troop group: TroopsStats {c count, p power}) as of its
        /// stats time: nothing counted yet, for each group the statistics form filters by (Infantry,
        /// Artillery, Armoured, Aerospace), which it reads by key (MemberStatisticsItemContext.GetTroopPower).
        /// </summary>
        private static JsonObject PlainTroopsStats()
        {
            var stats = new JsonObject();
            foreach (var kind in new[] { "a", "d", "i", "s" })
            {
                var byGroup = new JsonObject();
                foreach (var group in new[] { "0", "2", "4", "6" }) byGroup[group] = new JsonObject { ["c"] = 0, ["p"] = 0 };
                stats[kind] = byGroup;
            }
            return stats;
        }

        /// <summary>GetAllianceCmd.Output {i, n, d game data, u user notes, p, v, w known alliances, z, m, b troop stats}.</summary>
        private static JsonObject GetReply(JsonObject alliance)
        {
            return new JsonObject
            {
                ["i"] = Id(alliance), ["n"] = alliance["n"]["n"].DeepClone(), ["d"] = alliance["d"].DeepClone(),
                ["u"] = new JsonArray(), ["p"] = alliance["p"].DeepClone(), ["v"] = alliance["v"].DeepClone(),
                ["w"] = alliance["d"]["w"] == null ? null : alliance["d"]["w"].DeepClone(),
                ["z"] = new JsonObject(), ["m"] = new JsonObject(), ["b"] = new JsonObject()
            };
        }

        /// <summary>AllianceVisitCmd.Output {i, n, p, v, d game data, w known alliances}.</summary>
        private static JsonObject VisitReply(JsonObject alliance)
        {
            return new JsonObject
            {
                ["i"] = Id(alliance), ["n"] = alliance["n"]["n"].DeepClone(), ["p"] = alliance["p"].DeepClone(),
                ["v"] = alliance["v"].DeepClone(), ["d"] = alliance["d"].DeepClone(), ["w"] = new JsonArray()
            };
        }

        /// <summary>
        /// FindAppropriateAlliancesCmd.Output {a search items, n notes}: every alliance the player is
        /// not a member of.
        /// </summary>
        private static JsonObject Appropriate(JsonObject root)
        {
            var own = PlayerAllianceId(root);
            var others = Alliances(root).OfType<JsonObject>().Where(a => Id(a) != own).ToList();
            return new JsonObject
            {
                ["a"] = new JsonArray(others.Select(a => (JsonNode)new JsonObject
                {
                    ["i"] = Id(a), ["s"] = a["n"]["g"] == null ? 0 : a["n"]["g"].DeepClone(),
                    ["f"] = Vacancies(a), ["n"] = a["d"]["m"]["n"] == null ? false : a["d"]["m"]["n"].DeepClone(),
                    ["e"] = a["d"]["n"] != null && a["d"]["n"]["e"] != null && (bool)a["d"]["n"]["e"],
                    ["v"] = a["d"]["n"] == null || a["d"]["n"]["u"] == null ? 0 : a["d"]["n"]["u"].DeepClone()
                }).ToArray()),
                ["n"] = new JsonArray(others.Select(a => a["n"].DeepClone()).ToArray())
            };
        }

        private static int Vacancies(JsonObject alliance)
        {
            var membership = alliance["d"]["m"];
            var limit = membership["l"] == null ? 0 : (int)membership["l"];
            var members = membership["m"] as JsonArray;
            return System.Math.Max(0, limit - (members == null ? 0 : members.Count));
        }

        private static JsonArray Alliances(JsonObject root)
        {
            var list = root["alliances"] as JsonArray;
            if (list == null) root["alliances"] = list = new JsonArray();
            return list;
        }

        private static JsonObject Find(JsonObject root, long? id)
        {
            return id == null ? null : Alliances(root).OfType<JsonObject>().FirstOrDefault(a => Id(a) == id.Value);
        }

        private static long Id(JsonNode alliance)
        {
            return (long)alliance["n"]["i"];
        }

        private static long? PlayerAllianceId(JsonObject root)
        {
            var allianceData = root["user"]["g"]["aa"];
            var id = allianceData == null ? null : allianceData["i"];
            return id == null || id.GetValueKind() != JsonValueKind.Number ? (long?)null : (long)id;
        }

        /// <summary>The alliance id a GetAlliance / VisitAlliance body carries: the bare number.</summary>
        private static long? BodyId(string body)
        {
            long id;
            return body != null && long.TryParse(body.Trim(), out id) ? id : (long?)null;
        }
    }
}
