// Stands in for the game server's alliances: the alliances the data file lists ("alliances": each
// {n note, v rating value, p rating position, d game data}) and the ones the player creates, kept in
// memory for the server's run. CreateAlliance records a new alliance with the player as its leader
// and sets the player's alliance id and rank in the user data ("aa": i, r, j), so a later sign-in
// or user visit carries it; GetAlliance, VisitAlliance and GetAllianceNotes answer from the records,
// Alliance.FindAppropriateAlliances lists the alliances the player is not in, Alliance.AddRequest
// admits the player to an alliance that takes new members (or records a request; a trainee of its
// academy becomes a recruit), Alliance.JoinAcademy / JoinRandomAcademy / AcceptInvitation /
// DeclineInvitation, LeaveAlliance / CancelDeleteAlliance, Alliance.Extend and AllianceAchievement.ApplyBonus
// change the stored alliance and user data, and every method of the "gameAlliance" table is applied to the player's
// alliance and answered with its output (o, left out when there is none); the alliance's data
// (n name, d game data) goes along only when the request's known revision is behind the stored one.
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
        private const int DeputyRank = 20;
        private const int RecruitRank = 80;
        private const int CommonRoom = -1;
        private const int OutroShown = 10;
        private const int AllianceGlobalMessage = 66;
        private const int TrialDays = 7;
        private const int DeletionHours = 24;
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
            switch (method)
            {
                case "Alliance.JoinAcademy":
                    reply = world.Edit(root => JoinAcademy(root, world.PlayerId, request == null || request["i"] == null ? (long?)null : (long)request["i"]));
                    return true;
                case "Alliance.JoinRandomAcademy":
                    reply = world.Edit(root => JoinRandomAcademy(root, world.PlayerId, request));
                    return true;
                case "Alliance.AcceptInvitation":
                    reply = world.Edit(root => AcceptInvitation(root, world.PlayerId, request));
                    return true;
                case "Alliance.DeclineInvitation":
                    reply = world.Edit(root =>
                    {
                        var allianceId = request == null || request["o"] == null ? 0 : (long)request["o"];
                        RemoveInvitation(root, allianceId, world.PlayerId);
                        return UserReply(root, request, null, false);
                    });
                    return true;
                case "LeaveAlliance":
                    reply = world.Edit(root => Leave(root, world.PlayerId, BodyId(body)));
                    return true;
                case "CancelDeleteAlliance":
                    reply = world.Edit(root =>
                    {
                        var alliance = Find(root, BodyId(body));
                        if (alliance == null) return World.Fault(-1, "No alliance " + BodyId(body));
                        alliance["d"]["d"] = false;
                        alliance["d"]["e"] = null;
                        return "null";
                    });
                    return true;
                case "Alliance.Extend":
                    reply = world.Edit(root => Extend(root, request));
                    return true;
                case "AllianceAchievement.ApplyBonus":
                    reply = world.Edit(root => ApplyBonus(root, request));
                    return true;
                case "AllianceMission.SetUserAllianceMissionState":
                    // SetUserAllianceMissionStateCmd.Input {a alliance, m mission, s state}: kept in the user's missions (aa.ms {a, m, s, l}).
                    // The first outro shown puts the mission's chests (staticData.yd.bbs, one per step the alliance's mission
                    // completed: its l) into the player's stored items (bm.by {d, i, t, p}), under a new revision.
                    reply = world.Edit(root =>
                    {
                        var allianceData = root["user"]["g"]["aa"] as JsonObject;
                        if (allianceData == null || request == null) return World.Fault(-1, "User is not in alliance");
                        var missions = List(allianceData, "ms");
                        var mission = missions.OfType<JsonObject>().FirstOrDefault(m => (long)m["a"] == (long)request["a"] && (long)m["m"] == (long)request["m"]);
                        if (mission == null) missions.Add(mission = new JsonObject { ["a"] = (long)request["a"], ["m"] = (long)request["m"], ["l"] = 0 });
                        if ((int)request["s"] == OutroShown && (mission["s"] == null || (int)mission["s"] != OutroShown))
                        {
                            var missionData = Find(root, (long)request["a"])["d"]["k"]["m"].AsArray().First(m => (long)m["i"] == (long)request["m"]);
                            for (var step = 0; step < (int)missionData["l"]; step++)
                                ShopMethods.Store(root, (int)root["staticData"]["yd"]["bbs"][step]);
                            Raise(root["user"]["g"]);
                        }
                        mission["s"] = request["s"].DeepClone();
                        return "null";
                    });
                    return true;
            }
            if (world.TryGetReply("gameAlliance", method, out value))
            {
                reply = world.Edit(root =>
                {
                    var alliance = Find(root, PlayerAllianceId(root));
                    if (alliance == null) return null;
                    // The full alliance data goes along only when the client's known revision is behind; a change the
                    // client applies itself (OnOkPartial) is kept here without a new revision.
                    var known = request == null || request["r"] == null ? 0 : (long)request["r"];
                    var stale = known < (alliance["d"]["r"] == null ? 0 : Long(alliance["d"]["r"]));
                    var output = Apply(root, alliance, world.PlayerId, method, request == null ? null : request["o"]);
                    if (output is string) return (string)output;
                    var dto = new JsonObject { ["e"] = RefreshTimeoutMs, ["f"] = RefreshUserNoteTimeoutMs };
                    if (stale)
                    {
                        dto["n"] = alliance["n"]["n"].DeepClone();
                        dto["d"] = alliance["d"].DeepClone();
                    }
                    if (output != null) dto["o"] = ((JsonNode)output).DeepClone();
                    return dto.ToJsonString();
                });
                return reply != null;
            }
            return false;
        }

        /// <summary>
        /// Applies an alliance command (AllianceRequestDto {i, r, o input}) to the stored alliance and returns its
        /// output (null when the command has none), or a fault text. Members, requests, invitations (m), settings
        /// (a appearance, m, n academy), permissions (p), tower troop permissions (t), chat rooms and bans (q; the rooms also in the members' own data),
        /// message counts (y; the messages in the members' mail) are kept.
        /// </summary>
        private static object Apply(JsonObject root, JsonObject alliance, long playerId, string method, JsonNode input)
        {
            var data = alliance["d"].AsObject();
            var membership = data["m"].AsObject();
            var now = System.DateTime.UtcNow;
            var userId = input != null && input.GetValueKind() == JsonValueKind.Number ? (long)input : 0;
            switch (method)
            {
                case "Alliance.DeclineAllRequests":
                    membership["c"] = new JsonArray();
                    return null;
                case "Alliance.DeclineRequest":
                    RemoveWhere(membership["c"] as JsonArray, r => (long)r["i"] == userId);
                    return null;
                case "Alliance.AcceptRequest":
                    RemoveWhere(membership["c"] as JsonArray, r => (long)r["i"] == userId);
                    return AddMember(root, alliance, userId, RecruitRank, false);
                case "Alliance.InviteUser":
                    var invitation = new JsonObject { ["u"] = userId, ["i"] = playerId, ["d"] = World.Time(now) };
                    List(membership, "i").Add(invitation);
                    var other = OtherUser(root, userId);
                    if (other != null)
                    {
                        var otherAlliance = other["aa"] as JsonObject;
                        if (otherAlliance == null) other["aa"] = otherAlliance = new JsonObject();
                        List(otherAlliance, "n").Add(new JsonObject { ["i"] = Id(alliance), ["u"] = playerId, ["d"] = World.Time(now) });
                    }
                    return new JsonObject { ["i"] = invitation.DeepClone() };
                case "Alliance.CancelInvitation":
                    RemoveWhere(membership["i"] as JsonArray, i => (long)i["u"] == userId);
                    if (OtherUser(root, userId) != null && OtherUser(root, userId)["aa"] != null)
                        RemoveWhere(OtherUser(root, userId)["aa"]["n"] as JsonArray, i => (long)i["i"] == Id(alliance));
                    return null;
                case "Alliance.RemoveFromAlliance":
                    RemoveMember(root, alliance, userId);
                    return null;
                case "Alliance.ChangeRank":
                    var changed = Member(alliance, (long)input["u"]);
                    if (changed == null) return World.Fault(-1, "No member " + input["u"]);
                    if ((int)input["r"] == LeaderRank)
                    {
                        SetRank(root, alliance, playerId, DeputyRank);
                    }
                    SetRank(root, alliance, (long)input["u"], (int)input["r"]);
                    return null;
                case "Alliance.UpdateSettings":
                    var appearance = data["a"].AsObject();
                    if (input["d"] != null) appearance["d"] = input["d"].DeepClone();
                    if (input["e"] != null) appearance["e"] = input["e"].DeepClone();
                    if (input["r"] != null) membership["r"] = input["r"].DeepClone();
                    if (input["l"] != null) membership["a"] = input["l"].DeepClone();
                    if (input["a"] != null) data["n"] = input["a"].DeepClone();
                    membership["n"] = input["n"] != null && (bool)input["n"];
                    alliance["n"]["a"] = data["n"] == null ? null : data["n"].DeepClone();
                    return null;
                case "SetMembersPermittedToReturnTowerTroops":
                case "SetMembersPermittedToReturnTowerTroopsFromSlots":
                    // The tower data's permitted members (t p, ts from slots), replaced whole, under a new revision.
                    data["t"][method.EndsWith("FromSlots") ? "ts" : "p"] = input.DeepClone();
                    Raise(data);
                    return null;
                case "Alliance.SavePermissions":
                    data["p"] = new JsonObject { ["p"] = input["p"].DeepClone() };
                    return null;
                case "Alliance.SendMessage":
                    // Daily counts (y: t date, l by the leader, d by deputies), restarted each day.
                    var messages = data["y"] as JsonObject;
                    if (messages == null || messages["t"] == null || System.DateTime.Parse((string)messages["t"]).ToUniversalTime().Date != now.Date)
                        data["y"] = messages = new JsonObject { ["t"] = World.Time(now), ["l"] = 0, ["d"] = 0 };
                    var sender = Member(alliance, playerId);
                    var key = sender != null && (int)sender["r"] == LeaderRank ? "l" : "d";
                    messages[key] = (int)messages[key] + 1;
                    Broadcast(root, alliance, playerId, input);
                    return new JsonObject { ["l"] = messages["l"].DeepClone(), ["d"] = messages["d"].DeepClone() };
                case "AllianceManager.SetChatRoom":
                    Rooms(data)[((int)input["r"]).ToString()] = input["s"].DeepClone();
                    SetMembersRooms(root, alliance);
                    return null;
                case "AllianceManager.RemoveChatRoom":
                    Rooms(data).Remove(((int)input["r"]).ToString());
                    SetMembersRooms(root, alliance);
                    return null;
                case "AllianceManager.ChatBanUser":
                    var roomKey = ((int)input["r"]).ToString();
                    if (Rooms(data)[roomKey] == null)
                    {
                        if ((int)input["r"] != CommonRoom) return World.Fault(-1, "Room must be created.");
                        Rooms(data)[roomKey] = new JsonObject { ["n"] = "Common", ["k"] = new JsonArray() };
                    }
                    var room = Rooms(data)[roomKey].AsObject();
                    var banned = room["b"] as JsonObject;
                    if (banned == null) room["b"] = banned = new JsonObject();
                    banned[((long)input["u"]).ToString()] = new JsonObject
                    {
                        ["i"] = (long)input["u"], ["k"] = World.Time(now + System.TimeSpan.Parse((string)input["t"]))
                    };
                    return null;
                case "AllianceManager.ChatUnbanUser":
                    var unbanRoom = Rooms(data)[((int)input["r"]).ToString()];
                    if (unbanRoom != null && unbanRoom["b"] is JsonObject) unbanRoom["b"].AsObject().Remove(((long)input["u"]).ToString());
                    return null;
            }
            return null;
        }

        /// <summary>A number node's value, whether parsed or made here (a node made from an int casts to int only).</summary>
        private static long Long(JsonNode node)
        {
            return (long)World.Number(node);
        }

        /// <summary>
        /// SendAllianceMessageCmd.Input {t text, r ranks}: the text as an alliance message (t AllianceGlobalMessage, f the
        /// sender, o the addressee, a the alliance) in the mail of each other member of the ranks and, read and with no
        /// addressee, in the sender's, each under a new revision of its owner's data, so the next refresh carries it.
        /// </summary>
        private static void Broadcast(JsonObject root, JsonObject alliance, long playerId, JsonNode input)
        {
            var ranks = (input["r"] as JsonArray ?? new JsonArray()).Select(r => (int)r).ToList();
            foreach (var member in alliance["d"]["m"]["m"].AsArray().OfType<JsonObject>())
            {
                var userId = (long)member["u"];
                var gameData = OtherUser(root, userId);
                if (userId == playerId || gameData == null || !ranks.Contains((int)member["r"])) continue;
                MailMethods.Store(gameData, AllianceMessage(alliance, playerId, userId, input), false);
                Raise(gameData);
            }
            MailMethods.Store(root["user"]["g"], AllianceMessage(alliance, playerId, null, input), true);
            Raise(root["user"]["g"]);
        }

        private static JsonObject AllianceMessage(JsonObject alliance, long playerId, long? userId, JsonNode input)
        {
            return new JsonObject
            {
                ["t"] = AllianceGlobalMessage, ["d"] = World.Now(), ["f"] = playerId, ["o"] = userId, ["a"] = Id(alliance),
                ["x"] = input["t"] == null ? string.Empty : (string)input["t"]
            };
        }

        /// <summary>
        /// The alliance's chat rooms in its members' own alliance data (aa.cs, the rooms the client's chat joins): each
        /// member gets the rooms its rank may read (k), under a new revision of its data.
        /// </summary>
        private static void SetMembersRooms(JsonObject root, JsonObject alliance)
        {
            foreach (var member in alliance["d"]["m"]["m"].AsArray().OfType<JsonObject>())
            {
                var userId = (long)member["u"];
                var gameData = userId == (long)root["player"]["id"] ? root["user"]["g"] : OtherUser(root, userId);
                if (gameData == null || !(gameData["aa"] is JsonObject)) continue;
                var rooms = new JsonObject();
                foreach (var room in Rooms(alliance["d"].AsObject()))
                {
                    if (room.Value["k"] is JsonArray && room.Value["k"].AsArray().Any(k => (int)k == (int)member["r"])) rooms[room.Key] = room.Value.DeepClone();
                }
                gameData["aa"]["cs"] = rooms;
                Raise(gameData);
            }
        }

        /// <summary>Raises the revision of a player's game data (r), so the next refresh carries the changed data.</summary>
        private static void Raise(JsonNode gameData)
        {
            gameData["r"] = (gameData["r"] == null ? 0 : Long(gameData["r"])) + 1;
        }

        private static JsonObject Rooms(JsonObject data)
        {
            var chat = data["q"] as JsonObject;
            if (chat == null) data["q"] = chat = new JsonObject();
            var rooms = chat["r"] as JsonObject;
            if (rooms == null) chat["r"] = rooms = new JsonObject();
            return rooms;
        }

        /// <summary>
        /// AllianceJoinAcademyCmd: input {i alliance}; no output. An alliance with an academy (n {e enabled, u
        /// places}) takes the player as a trainee on trial (user data aa: i, r, t trial, j, tf trial end), under the
        /// user data's next revision.
        /// </summary>
        private static string JoinAcademy(JsonObject root, long playerId, long? id)
        {
            var alliance = Find(root, id);
            if (alliance == null) return World.Fault(-1, "No alliance " + id);
            if (PlayerAllianceId(root) != null) return World.Fault(AlreadyInAllianceError, "User is already in alliance");
            var academy = alliance["d"]["n"];
            if (academy == null || academy["e"] == null || !(bool)academy["e"] || Vacancies(alliance) == 0) return World.Fault(-1, "The alliance takes no trainees");
            AddMember(root, alliance, playerId, RecruitRank, true);
            // The user's data has changed: its next refresh (AutoRefresh, a user command) carries it.
            Raise(root["user"]["g"]);
            return "null";
        }

        /// <summary>
        /// AllianceJoinRandomAcademyCmd (a user command, no input or output): the first alliance with an academy
        /// and a free place takes the player as a trainee; a player already in an academy stays there. The reply
        /// carries the stored user data (a full refresh), which names the alliance.
        /// </summary>
        private static string JoinRandomAcademy(JsonObject root, long playerId, JsonObject request)
        {
            if (PlayerAllianceId(root) == null)
            {
                var alliance = Alliances(root).OfType<JsonObject>().FirstOrDefault(a => a["d"]["n"] != null && a["d"]["n"]["e"] != null
                    && (bool)a["d"]["n"]["e"] && Vacancies(a) > 0);
                if (alliance == null) return World.Fault(-1, "No academy has a free place");
                AddMember(root, alliance, playerId, RecruitRank, true);
            }
            return UserReply(root, request, null, true);
        }

        /// <summary>
        /// AcceptAllianceInvitationCmd: input o alliance id; no output. The player joins the inviting alliance as a
        /// recruit; the reply carries the stored user data (a full refresh), which names the alliance.
        /// </summary>
        private static string AcceptInvitation(JsonObject root, long playerId, JsonObject request)
        {
            var id = request == null || request["o"] == null ? (long?)null : (long)request["o"];
            var alliance = Find(root, id);
            var invitations = root["user"]["g"]["aa"] == null ? null : root["user"]["g"]["aa"]["n"] as JsonArray;
            if (alliance == null || invitations == null || !invitations.Any(i => i != null && (long)i["i"] == id.Value)) return World.Fault(-1, "Alliance invitation not found.");
            if (PlayerAllianceId(root) != null) return World.Fault(AlreadyInAllianceError, "User is already in alliance");
            RemoveInvitation(root, id.Value, playerId);
            AddMember(root, alliance, playerId, RecruitRank, false);
            return UserReply(root, request, null, true);
        }

        /// <summary>
        /// LeaveAllianceCmd: input the alliance id; output {t deletion time}. The leader's leaving starts the
        /// alliance's deletion (d: d in progress, e time), which CancelDeleteAlliance stops; anyone else leaves.
        /// </summary>
        private static string Leave(JsonObject root, long playerId, long? id)
        {
            var alliance = Find(root, id);
            if (alliance == null || PlayerAllianceId(root) != id) return World.Fault(-1, "User is not in alliance " + id);
            var member = Member(alliance, playerId);
            var deletion = System.DateTime.UtcNow.AddHours(DeletionHours);
            if (member != null && (int)member["r"] == LeaderRank)
            {
                alliance["d"]["d"] = true;
                alliance["d"]["e"] = World.Time(deletion);
            }
            else
            {
                RemoveMember(root, alliance, playerId);
            }
            return new JsonObject { ["t"] = World.Time(deletion) }.ToJsonString();
        }

        /// <summary>
        /// AllianceExtendCmd (a user command): input {a alliance, i extension id}; no output. The static alliance
        /// data's extension (yd.e: i, l members limit, p price) raises the alliance's members limit and is paid from
        /// the player's resources; the alliance gets a new revision, so its next reply carries the full data.
        /// </summary>
        private static string Extend(JsonObject root, JsonObject request)
        {
            var input = request == null ? null : request["o"];
            var alliance = Find(root, input == null || input["a"] == null ? (long?)null : (long)input["a"]);
            var extensions = root["staticData"]["yd"]["e"] as JsonArray;
            var extension = extensions == null || input == null ? null : extensions.FirstOrDefault(e => e != null && (int)e["i"] == (int)input["i"]);
            if (alliance == null || extension == null) return World.Fault(-1, "No such alliance or extension");
            alliance["d"]["m"]["l"] = extension["l"].DeepClone();
            alliance["d"]["r"] = Long(alliance["d"]["r"]) + 1;
            var resources = root["user"]["g"]["a"]["r"].AsObject();
            foreach (var price in extension["p"].AsObject()) resources[price.Key] = World.Num((resources[price.Key] == null ? 0 : World.Number(resources[price.Key])) - World.Number(price.Value));
            return UserReply(root, request, null, false);
        }

        /// <summary>
        /// AllianceAchievementApplyBonusCmd (a user command): input o the achievement type. The player's active bonuses
        /// of that type (user stats pd.ex: t type, i levels {b state 2 active / 3 applied, u alliance applied in}) are
        /// applied in the player's alliance: their skill points (static yd.t levels li: b.s) go to the player's skill
        /// points (sa.p); the reply carries the stored user data (a full refresh).
        /// </summary>
        private static string ApplyBonus(JsonObject root, JsonObject request)
        {
            var type = request == null || request["o"] == null ? -1 : Long(request["o"]);
            var gameData = root["user"]["g"];
            var achievements = gameData["pd"] == null ? null : gameData["pd"]["ex"] as JsonArray;
            var info = achievements == null ? null : achievements.OfType<JsonObject>().FirstOrDefault(a => Long(a["t"]) == type);
            var staticType = (root["staticData"]["yd"]["t"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(t => Long(t["i"]) == type);
            if (info == null || !(info["i"] is JsonObject) || staticType == null || PlayerAllianceId(root) == null) return World.Fault(-1, "Cannot get bonus");
            var points = 0L;
            foreach (var level in info["i"].AsObject().Where(l => l.Value != null && Long(l.Value["b"]) == 2).ToList())
            {
                level.Value["b"] = 3;
                level.Value["u"] = PlayerAllianceId(root).Value;
                var levelInfo = staticType["li"][int.Parse(level.Key) - 1]["b"];
                points += levelInfo == null || levelInfo["s"] == null ? 0 : Long(levelInfo["s"]);
            }
            var skills = gameData["sa"] as JsonObject;
            if (skills != null) skills["p"] = (skills["p"] == null ? 0 : Long(skills["p"])) + points;
            return UserReply(root, request, null, true);
        }

        /// <summary>
        /// A ResponseDto {e, f, v revision, t time, o value}; with refresh the user data has changed on the server:
        /// the stored data goes along under a new revision (g, a full user refresh), else the known revision is echoed.
        /// </summary>
        private static string UserReply(JsonObject root, JsonObject request, JsonNode value, bool refresh)
        {
            var known = request != null && request["r"] != null ? (long)request["r"] : 0;
            var dto = new JsonObject { ["e"] = RefreshTimeoutMs, ["f"] = RefreshUserNoteTimeoutMs, ["v"] = known, ["t"] = World.Now() };
            if (refresh)
            {
                var gameData = root["user"]["g"].AsObject();
                var revision = System.Math.Max(known, gameData["r"] == null ? 0 : (long)gameData["r"]) + 1;
                gameData["r"] = revision;
                gameData["t"] = World.Now();
                dto["v"] = revision;
                dto["g"] = gameData.DeepClone();
            }
            if (value != null) dto["o"] = value;
            return dto.ToJsonString();
        }

        /// <summary>
        /// Adds a member (rank, on trial or not) to the alliance and names the alliance in the member's user data
        /// (the player's or another player's aa: i, r, j, t trial, tf trial end); returns the member.
        /// </summary>
        private static JsonObject AddMember(JsonObject root, JsonObject alliance, long userId, int rank, bool trial)
        {
            var now = World.Now();
            var isPlayer = userId == (long)root["player"]["id"];
            var gameData = isPlayer ? root["user"]["g"] : OtherUser(root, userId);
            var map = gameData == null ? null : gameData["map"];
            var member = new JsonObject
            {
                ["u"] = userId, ["r"] = rank, ["c"] = false, ["d"] = false,
                ["s"] = new JsonObject { ["d"] = now, ["s"] = 0 },
                ["l"] = now, ["j"] = now, ["m"] = map == null ? null : map.DeepClone(),
                ["w"] = now, ["z"] = PlainTroopsStats()
            };
            var membership = alliance["d"]["m"];
            membership["m"].AsArray().Add(member);
            alliance["n"]["m"] = membership["m"].AsArray().Count;
            // The player's invitation of this alliance is used up by joining it, however the player joins.
            if (isPlayer) RemoveInvitation(root, Id(alliance), userId);
            if (gameData != null)
            {
                var allianceData = gameData["aa"] as JsonObject;
                if (allianceData == null) gameData["aa"] = allianceData = new JsonObject();
                allianceData["i"] = Id(alliance);
                allianceData["r"] = rank;
                allianceData["j"] = now;
                allianceData["t"] = trial;
                if (trial) allianceData["tf"] = World.Time(System.DateTime.UtcNow.AddDays(TrialDays));
            }
            return member.DeepClone().AsObject();
        }

        private static void RemoveMember(JsonObject root, JsonObject alliance, long userId)
        {
            var members = alliance["d"]["m"]["m"].AsArray();
            RemoveWhere(members, m => (long)m["u"] == userId);
            alliance["n"]["m"] = members.Count;
            var gameData = userId == (long)root["player"]["id"] ? root["user"]["g"] : OtherUser(root, userId);
            var allianceData = gameData == null ? null : gameData["aa"] as JsonObject;
            if (allianceData != null)
            {
                allianceData["o"] = Id(alliance);
                allianceData["i"] = null;
                allianceData["r"] = null;
                allianceData["t"] = false;
            }
        }

        private static void SetRank(JsonObject root, JsonObject alliance, long userId, int rank)
        {
            var member = Member(alliance, userId);
            if (member != null) member["r"] = rank;
            var gameData = userId == (long)root["player"]["id"] ? root["user"]["g"] : OtherUser(root, userId);
            if (gameData != null && gameData["aa"] != null) gameData["aa"]["r"] = rank;
        }

        /// <summary>Drops the alliance's invitation of the user from both sides (the alliance's m.i, the user's aa.n).</summary>
        private static void RemoveInvitation(JsonObject root, long allianceId, long userId)
        {
            var alliance = Find(root, allianceId);
            if (alliance != null) RemoveWhere(alliance["d"]["m"]["i"] as JsonArray, i => (long)i["u"] == userId);
            var allianceData = root["user"]["g"]["aa"];
            if (allianceData != null) RemoveWhere(allianceData["n"] as JsonArray, i => (long)i["i"] == allianceId);
        }

        private static JsonObject Member(JsonObject alliance, long userId)
        {
            return alliance["d"]["m"]["m"].AsArray().OfType<JsonObject>().FirstOrDefault(m => (long)m["u"] == userId);
        }

        private static JsonObject OtherUser(JsonObject root, long userId)
        {
            var others = root["otherUsers"] as JsonObject;
            return others == null ? null : others[userId.ToString()] as JsonObject;
        }

        private static JsonArray List(JsonObject parent, string key)
        {
            var list = parent[key] as JsonArray;
            if (list == null) parent[key] = list = new JsonArray();
            return list;
        }

        private static void RemoveWhere(JsonArray list, System.Func<JsonNode, bool> match)
        {
            if (list == null) return;
            foreach (var item in list.Where(i => i != null && match(i)).ToList()) list.Remove(item);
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
            var gold = resources["g"] == null ? 0 : Long(resources["g"]);
            if (gold < price) return World.Fault(NotEnoughResourcesError, "Not enough gold money to create alliance");
            resources["g"] = World.Num(gold - price);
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
                // A new alliance starts on its first mission (c names the next one): troops trained, for a week.
                ["k"] = new JsonObject { ["c"] = 2, ["m"] = new JsonArray(new JsonObject
                {
                    ["i"] = 1, ["a"] = 5, ["s"] = 1, ["f"] = now, ["t"] = World.Time(System.DateTime.UtcNow.AddDays(7)),
                    ["v"] = 0, ["u"] = new JsonObject(), ["l"] = 0, ["n"] = new JsonArray()
                }) },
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
            var trial = root["user"]["g"]["aa"] != null && root["user"]["g"]["aa"]["t"] != null && (bool)root["user"]["g"]["aa"]["t"];
            if (PlayerAllianceId(root) == id && trial)
            {
                // A trainee of the alliance's academy asks to join it: admitted as a recruit.
                root["user"]["g"]["aa"]["t"] = false;
                SetRank(root, alliance, playerId, RecruitRank);
                return new JsonObject { ["r"] = null, ["m"] = Member(alliance, playerId).DeepClone() }.ToJsonString();
            }
            if (PlayerAllianceId(root) != null) return World.Fault(AlreadyInAllianceError, "User is already in alliance");
            var now = World.Now();
            var membership = alliance["d"]["m"];
            var open = membership["n"] != null && (bool)membership["n"];
            var allianceData = root["user"]["g"]["aa"] as JsonObject;
            if (allianceData == null) root["user"]["g"]["aa"] = allianceData = new JsonObject();
            // The user's data changes either way: its next refresh (AutoRefresh, a user command) carries it.
            Raise(root["user"]["g"]);
            if (!open || Vacancies(alliance) == 0)
            {
                // The user's requests (aa.a) keep the pending one, the alliance's received requests (m.c: i user, d) its sender.
                var pending = new JsonObject { ["i"] = id.Value, ["d"] = now };
                List(membership.AsObject(), "c").Add(new JsonObject { ["i"] = playerId, ["d"] = now });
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
            RemoveInvitation(root, id.Value, playerId);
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

        /// <summary>
        /// The notes of the alliances the player's data names (aa: i its alliance, n invitations, a requests), which
        /// SignIn2 hands on (SignInResultDto y) for the client's alliance-note store.
        /// </summary>
        public static JsonArray KnownNotes(JsonObject root)
        {
            var data = root["user"]["g"]["aa"];
            var ids = new[] { "n", "a" }.SelectMany(k => data == null ? new JsonArray() : data[k] as JsonArray ?? new JsonArray())
                .Where(i => i != null).Select(i => (long?)(long)i["i"]).Concat(new[] { PlayerAllianceId(root) }).ToList();
            return new JsonArray(Alliances(root).Where(a => ids.Contains(Id(a))).Select(a => a["n"].DeepClone()).ToArray());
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
