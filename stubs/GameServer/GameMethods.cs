// Stands in for the game server's segment (http://{address}/segment.ashx): SignIn2 built from the
// data file's sign-in template, user and static data; GetUserNotes and VisitUser3 from the player
// when the request names the player (VisitUser3 of a user no data holds: a fault); the mail methods and
// the read/removed ids a request carries through MailMethods, its producer collections through SectorMethods; every other method from the data file's
// reply tables: "gameFault" (a fault reply, e.g. payments: unpaid), "gamePlain" (the reply is the value), "gameUser" (wrapped in the ResponseDto the
// client's UserResponse reads, as a partial refresh: the next revision and the normalization time) and
// "gameAlliance" (wrapped in an AllianceResponseDto). Program signs whatever this returns.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class GameMethods
    {
        public const long RefreshTimeoutMs = 10000;
        public const long RefreshUserNoteTimeoutMs = 60000;

        public static string Handle(World world, string method, string body)
        {
            var request = AuthMethods.Parse(body);
            MailMethods.ApplyReadAndRemoved(world, request);
            SettingsMethods.ApplySettings(world, request);
            SectorMethods.ApplyClicks(world, request);
            string mailReply;
            if (MailMethods.TryHandle(world, method, request, out mailReply))
            {
                return mailReply;
            }
            if (InventoryMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (AllianceMethods.TryHandle(world, method, body, request, out mailReply)) return mailReply;
            if (UnitsMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (SectorMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (MapMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (MiscMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (NotesMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (LocaleMethods.TryHandle(world, method, body, out mailReply)) return mailReply;
            if (ChatMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (SettingsMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (ShopMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (QuestMethods.TryHandle(world, method, request, out mailReply)) return mailReply;
            if (RatingMethods.TryHandle(world, method, body, out mailReply)) return mailReply;

            if (method == "SignIn2")
            {
                return SignIn(world, request).ToJsonString();
            }

            if (method == "GetUserNotes")
            {
                return GetUserNotes(world, request).ToJsonString();
            }
            if (method == "VisitUser3")
            {
                return VisitUser(world, request);
            }

            JsonNode value;
            if (world.TryGetReply("gameFault", method, out value))
            {
                // A fault the data file names, e.g. every payment: the stand-in takes no money.
                return "e" + value.ToJsonString();
            }
            if (world.TryGetReply("gamePlain", method, out value))
            {
                return value == null ? "null" : value.ToJsonString();
            }
            if (world.TryGetReply("gameUser", method, out value))
            {
                return UserReply(request, value);
            }
            if (world.TryGetReply("gameAlliance", method, out value))
            {
                return new JsonObject
                {
                    ["e"] = RefreshTimeoutMs,
                    ["f"] = RefreshUserNoteTimeoutMs,
                    ["o"] = value
                }.ToJsonString();
            }
            return World.Fault(-1, "Method " + method + " is not served by the stand-in");
        }

        /// <summary>
        /// The value wrapped in the ResponseDto the client's UserResponse reads: the revision after the
        /// request's known one and the normalization time (now), as a partial refresh, so the command's
        /// Edit applies the value; "o" is left out when there is no value.
        /// </summary>
        public static string UserReply(JsonObject request, JsonNode value)
        {
            var reply = new JsonObject
            {
                ["e"] = RefreshTimeoutMs,
                ["f"] = RefreshUserNoteTimeoutMs,
                ["v"] = (request != null && request["r"] != null ? (long)request["r"] : 0) + 1,
                ["t"] = World.Now(),
                ["n"] = World.Now()
            };
            // "o" only when there is a value: a command without output reads a ResponseDto, which has no "o".
            if (value != null) reply["o"] = value;
            return reply.ToJsonString();
        }

        /// <summary>
        /// UserGetNotesCmd.Output {z notes}: the player's note when the request names the player by
        /// id (u) or social id (s); there are no other players.
        /// </summary>
        private static JsonObject GetUserNotes(World world, JsonObject request)
        {
            var notes = new JsonArray();
            if (Names(request, "u", world.PlayerId.ToString()) || Names(request, "s", "um" + world.PlayerId))
            {
                notes.Add(PlayerNote(world));
            }
            return new JsonObject { ["z"] = notes };
        }

        /// <summary>GetUserGameDataCmd.Output {i user id, g game data}: the player's data when asked for the player.</summary>
        private static string VisitUser(World world, JsonObject request)
        {
            var userId = request != null && request["i"] != null ? (long)request["i"] : 0;
            // A user the data does not hold: the fault Generic_ObjectNotFound (1), not game data the client can't read.
            if (userId != world.PlayerId) return World.Fault(1, "User " + userId + " not found");
            return new JsonObject { ["i"] = userId, ["g"] = world.Get("user")["g"].DeepClone() }.ToJsonString();
        }

        /// <summary>UserNote {i, g segment, v revision, s social id, r registered, l level, a sector name, u avatar, m map position}.</summary>
        private static JsonObject PlayerNote(World world)
        {
            var gameData = world.Get("user")["g"].AsObject();
            var sector = gameData["sd"] as JsonObject;
            var account = gameData["a"] as JsonObject;
            var common = gameData["cd"] as JsonObject;
            return new JsonObject
            {
                ["i"] = world.PlayerId,
                ["g"] = 0,
                ["v"] = gameData["r"] == null ? 0 : gameData["r"].DeepClone(),
                ["s"] = "um" + world.PlayerId,
                ["r"] = common == null || common["r"] == null ? null : common["r"].DeepClone(),
                ["l"] = account == null || account["l"] == null ? 0 : account["l"].DeepClone(),
                ["a"] = sector == null || sector["i"] == null ? null : sector["i"].DeepClone(),
                ["u"] = sector == null || sector["a"] == null ? null : sector["a"].DeepClone(),
                ["m"] = gameData["map"] == null ? null : gameData["map"].DeepClone()
            };
        }

        private static bool Names(JsonObject request, string key, string id)
        {
            var ids = request == null ? null : request[key] as JsonArray;
            if (ids == null) return false;
            foreach (var item in ids)
            {
                if (item != null && item.ToJsonString().Trim('"') == id) return true;
            }
            return false;
        }

        /// <summary>
        /// SignInResultDto2 {l sign-in result, s static data}: the template with this segment's
        /// address, a new session, the server time, the user and the notes of the alliances its data names (y);
        /// the static data is left out when the client already holds its hash.
        /// </summary>
        private static JsonObject SignIn(World world, JsonObject request)
        {
            var staticData = world.Get("staticData");
            var signIn = world.Get("signIn").AsObject();
            LocaleMethods.Apply(world, request, signIn, staticData.AsObject());
            var staticHash = Signing.Md5(staticData.ToJsonString());
            var knownHashes = request == null ? null : request["h"] as JsonArray;
            if (knownHashes != null)
            {
                foreach (var hash in knownHashes)
                {
                    if (hash != null && (string)hash == staticHash) staticData = null;
                }
            }

            SectorMethods.Depart(world);
            var user = world.Get("user").AsObject();
            // The user the auth server signed in (SignInDto "s": its social id "um" + id and name), with the stored game data.
            var social = request == null ? null : request["s"] as JsonObject;
            if (social != null && social["i"] != null && ((string)social["i"]).StartsWith("um"))
            {
                user["i"] = long.Parse(((string)social["i"]).Substring(2));
                user["s"]["i"] = social["i"].DeepClone();
                if (social["n"] != null) user["s"]["n"] = social["n"].DeepClone();
            }
            // The stored state stands as of now: normalization time and the sign-in time.
            var gameData = user["g"] as JsonObject;
            if (gameData != null)
            {
                gameData["t"] = World.Now();
                world.Edit(root => root["user"]["g"]["t"] = gameData["t"].DeepClone());
                var commonData = gameData["cd"] as JsonObject;
                if (commonData != null)
                {
                    commonData["v"] = World.Now();
                    world.Edit(root => root["user"]["g"]["cd"]["v"] = commonData["v"].DeepClone());
                }
            }

            signIn["r"] = null;
            signIn["a"] = new JsonArray(world.Address);
            signIn["w"] = world.Address + "/content";
            signIn["k"] = Guid.NewGuid().ToString("N");
            signIn["s"] = staticHash;
            signIn["i"] = 0;
            signIn["t"] = World.Now();
            signIn["e"] = RefreshTimeoutMs;
            signIn["u"] = user;
            signIn["y"] = world.Edit(root => AllianceMethods.KnownNotes(root));
            signIn["o"] = world.Edit(root => NotesMethods.KnownNotes(root));

            return new JsonObject { ["l"] = signIn, ["s"] = staticData };
        }
    }
}
