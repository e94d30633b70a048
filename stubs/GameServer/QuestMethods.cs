// Stands in for the game server's quests, daily quests, treasure box, loyalty days, session chest and
// achievements, on the player's stored data (user g: qd quests {q states: l quest id, i prototype, s state,
// a opened, t started, d deadline, c completions}, lp loyalty {p days with a prize, d today}, ch session chest
// {t next chest, l last, c count, p prize}, pd.a achievements {i type, l level, r read, a prize waiting, p gold,
// s resources}, a.r resources), kept for the run. Commands the client applies only from a full refresh
// (CloseQuest, StartQuest, RefreshDailyQuests, ReadAchievement, OpenTreasureBox) are answered with the stored
// game data under a new revision (ResponseDto v, g); the others as user replies under the next revision (EditReply),
// so the client applies their output:
// - CloseQuest {i quest id} / CloseQuests {q [{i}]}: the quest's state leaves the stored quests; a completed
//   one gives its bonuses' resources and experience (the state's b, else the quest's: r, e to a.x).
// - TryCompleteQuest {c code, p param}: completes the stored quests in progress whose open completions are
//   met on the stored data (a building of the type at the level, the next one once its construction's finish has passed;
//   a client code the request names; a daily one's deadline passed); true when one was, stored under a revision past the reply's.
// - StartQuest {i quest id}: a new quest (state 0) starts now, its deadline its daily duration (c[0].l.d minutes) from now.
// - RefreshDailyQuests: the daily quests (prototypes from 180000) neither in progress nor completed (their prize waiting)
//   are new again; refreshed now (qd a: r time, n count).
// - BlackMarket.ActivateItem of a daily quests reset item (staticData bk i rd: k kind), once ShopMethods has used it up:
//   counted (qd a z), and the data's daily prototypes (dailyQuests) of its kind (static dd q k) neither in progress nor
//   completed (their prize waiting) open anew; answered with the stored game data, so the client lists them.
// - OpenTreasureBox {b box, p prototype}: the treasure event's box is opened: its state is completed and the
//   discount the treasure quest holds (d) is won: it becomes the player's gift discount's (di); true.
// - LoyalityProgramManager.GiveLoyalityProgramPrize {d days}: the days' prizes (staticData.lp) are taken and
//   their resources answered (GiveLoyaltyProgramPrizeCmd.Output {r, s}); a day taken already or after today (lp d)
//   is refused with the fault LoyalityProgram_NoPrizeForSuchDay (4500) and nothing is taken.
// - CalculateReward: CalculateRewardCmd.Output {p the stored chest prize}; ClaimReward: the prize is given, the
//   next chest is due a chest interval from now: ClaimSessionChestRewardCmd.Output {n next, p next prize}.
// - ReadAchievement {i type, l level}: the achievement is read, its gold and resources given.
// - SendFreeGifts {u receivers' social ids}: they join the ids sent a gift today (pd.fg s); those new to it are answered;
//   AcceptFreeGifts {i request ids}: the received gifts (pd.fg g) of those requests are taken and their resources given.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class QuestMethods
    {
        private const int InProgress = 5;
        private const int Completed = 9;
        private const int GiftDiscount = 32;
        private const int DailyPrototypeStart = 180000;
        private const int NoPrizeForSuchDay = 4500;
        private static readonly TimeSpan ChestInterval = TimeSpan.FromMinutes(15);

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            var input = request == null ? null : request["o"];
            switch (method)
            {
                case "CloseQuest":
                    world.Edit(root => Close(root, (int)input["i"]));
                    reply = Refresh(world, request, null);
                    return true;
                case "CloseQuests":
                    world.Edit(root => (input["q"] as JsonArray).Sum(q => Close(root, (int)q["i"])));
                    // The reply's revision, then the closing's after it, so the next refresh (AutoRefresh) carries it: the client counts its daily quests (a reset item's check) from full data only.
                    world.Edit(root => { World.Revise(root, request); World.Revise(root, request); return 0; });
                    reply = EditReply(world, request, null);
                    return true;
                case "TryCompleteQuest":
                    reply = EditReply(world, request, world.Edit(root => TryComplete(root, input, request)));
                    return true;
                case "StartQuest":
                    world.Edit(root => Start(root, (int)input["i"]));
                    reply = Refresh(world, request, null);
                    return true;
                case "RefreshDailyQuests":
                    world.Edit(RefreshDaily);
                    reply = Refresh(world, request, null);
                    return true;
                case "OpenTreasureBox":
                    world.Edit(root => OpenBox(root, (int)input["p"]));
                    reply = Refresh(world, request, true);
                    return true;
                case "LoyalityProgramManager.GiveLoyalityProgramPrize":
                    var prize = world.Edit(root => GiveLoyaltyPrize(root, input["d"] as JsonArray));
                    reply = prize == null ? World.Fault(NoPrizeForSuchDay, "There is no prize for such day") : EditReply(world, request, prize);
                    return true;
                case "CalculateReward":
                    reply = EditReply(world, request, world.Edit(root => new JsonObject { ["p"] = Chest(root)["p"] == null ? null : Chest(root)["p"].DeepClone() }));
                    return true;
                case "ClaimReward":
                    reply = EditReply(world, request, world.Edit(ClaimChest));
                    return true;
                case "ReadAchievement":
                    world.Edit(root => ReadAchievement(root, (int)input["i"], (int)input["l"]));
                    reply = Refresh(world, request, null);
                    return true;
                case "SendFreeGifts":
                    reply = EditReply(world, request, world.Edit(root => SendGifts(root, input["u"] as JsonArray)));
                    return true;
                case "AcceptFreeGifts":
                    reply = EditReply(world, request, world.Edit(root => AcceptGifts(root, input["i"] as JsonArray)));
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A user reply under the revision after the request's with the time the user stands normalized at (n: now),
        /// which the client takes as a partial refresh and so applies the command's output (Edit); a reply under the
        /// request's revision would be taken as current data (EditOnFullUserRefresh only). The stored revision follows.
        /// </summary>
        public static string EditReply(World world, JsonObject request, JsonNode value)
        {
            var revision = world.Edit(root =>
            {
                var next = (request != null && request["r"] != null ? (long)request["r"] : 0) + 1;
                if (User(root)["r"] == null || (long)User(root)["r"] < next) User(root)["r"] = next;
                return next;
            });
            var reply = JsonNode.Parse(GameMethods.UserReply(request, value)).AsObject();
            reply["v"] = revision;
            reply["n"] = World.Now();
            return reply.ToJsonString();
        }

        /// <summary>A user reply carrying the stored game data (standing at its stored normalization time, the sign-in) under the next revision, which the client takes as a full refresh.</summary>
        private static string Refresh(World world, JsonObject request, JsonNode value)
        {
            return world.Edit(root =>
            {
                var known = request != null && request["r"] != null ? (long)request["r"] : 0;
                var revision = Math.Max(known, User(root)["r"] == null ? 0 : (long)User(root)["r"]) + 1;
                User(root)["r"] = revision;
                var reply = new JsonObject { ["e"] = 30000, ["f"] = 60000, ["v"] = revision, ["t"] = World.Now(), ["g"] = User(root).DeepClone() };
                if (value != null) reply["o"] = value.DeepClone();
                return reply.ToJsonString();
            });
        }

        private static int Close(JsonObject root, int questId)
        {
            var state = States(root).FirstOrDefault(s => (int)s["l"] == questId);
            if (state == null) return 0;
            States(root).Remove(state);
            if ((int)state["s"] == Completed)
            {
                var bonuses = state["b"] ?? Quest(root, q => (int)q["l"] == questId)?["b"];
                Give(root, bonuses == null ? null : bonuses["r"]);
                if (bonuses != null && bonuses["e"] != null) User(root)["a"]["x"] = World.Num(World.Number(User(root)["a"]["x"]) + World.Number(bonuses["e"]));
            }
            return 1;
        }

        private static bool TryComplete(JsonObject root, JsonNode input, JsonObject request)
        {
            var code = input == null || input["c"] == null ? 0 : (int)input["c"];
            var buildings = User(root)["sd"]["s"]["o"] as JsonArray;
            var completed = false;
            foreach (var state in States(root).Where(s => (int)s["s"] == InProgress && s["c"] is JsonArray))
            {
                var completions = (JsonArray)state["c"];
                foreach (var completion in completions.Where(c => (int)c["s"] != Completed))
                {
                    var building = completion["b"];
                    var byClient = completion["c"];
                    if ((building != null && buildings.Any(o => (int)o["t"] == (int)building["i"] && o["c"]?["l"] != null && Level(o) >= (int)building["l"]))
                        || (byClient != null && byClient["c"] != null && (int)byClient["c"] == code)
                        || (completion["l"] != null && state["d"] != null && World.Passed(state["d"])))
                    {
                        completion["s"] = Completed;
                    }
                }
                if (completions.All(c => (int)c["s"] == Completed))
                {
                    state["s"] = Completed;
                    completed = true;
                }
            }
            // The reply's revision, then the completion's after it, so the next refresh (AutoRefresh) carries it.
            if (completed)
            {
                World.Revise(root, request);
                World.Revise(root, request);
            }
            return completed;
        }

        /// <summary>A stored building's level as the client shows it: the next one once its construction's finish has passed (a repair's raises none).</summary>
        private static int Level(JsonNode building)
        {
            var broken = building["b"]?["b"] != null && (bool)building["b"]["b"];
            return (int)building["c"]["l"] + (building["c"]["f"] != null && World.Passed(building["c"]["f"]) && !broken ? 1 : 0);
        }

        private static int Start(JsonObject root, int questId)
        {
            var state = States(root).FirstOrDefault(s => (int)s["l"] == questId && (int)s["s"] == 0);
            if (state == null) return 0;
            var daily = state["c"] is JsonArray completions && completions.Count > 0 ? completions[0]["l"] : null;
            var now = DateTime.UtcNow;
            state["s"] = InProgress;
            state["t"] = World.Time(now);
            if (daily != null) state["d"] = World.Time(now.AddMinutes((double)daily["d"]));
            return 1;
        }

        private static int RefreshDaily(JsonObject root)
        {
            foreach (var state in States(root).Where(s => (int)s["i"] >= DailyPrototypeStart && (int)s["s"] != InProgress && (int)s["s"] != Completed))
            {
                state["s"] = 0;
                state["a"] = World.Now();
                state.AsObject().Remove("t");
                state.AsObject().Remove("d");
                if (state["c"] is JsonArray completions) foreach (var c in completions) c["s"] = 0;
            }
            var quests = User(root)["qd"].AsObject();
            var daily = quests["a"] as JsonObject;
            if (daily == null) quests["a"] = daily = new JsonObject();
            daily["r"] = World.Now();
            daily["n"] = (daily["n"] == null ? 0 : (int)daily["n"]) + 1;
            return 0;
        }

        /// <summary>The activation's reply, or for a daily quests reset item the stored game data after the reset, with the activation's output.</summary>
        public static string ResetDaily(World world, JsonObject request, string activated)
        {
            return world.Edit(root =>
            {
                var reset = (root["staticData"]["bk"]["i"] as JsonArray).FirstOrDefault(i => (int)i["i"] == (int)request["o"]["i"])?["rd"];
                if (reset == null) return activated;
                var daily = User(root)["qd"]["a"];
                daily["z"] = (daily["z"] == null ? 0 : (int)daily["z"]) + 1;
                var kinds = root["staticData"]["dd"]["q"].AsArray();
                foreach (var prototype in root["dailyQuests"].AsArray().Where(p => kinds.Any(q => (int)q["i"] == (int)p["i"] - DailyPrototypeStart && (int)q["k"] == (int)reset["k"])
                    && !States(root).Any(s => (int)s["i"] == (int)p["i"] && ((int)s["s"] == InProgress || (int)s["s"] == Completed))))
                {
                    States(root).Remove(States(root).FirstOrDefault(s => (int)s["i"] == (int)prototype["i"]));
                    var state = prototype.DeepClone();
                    state["a"] = World.Now();
                    States(root).Add(state);
                }
                return Refresh(world, request, JsonNode.Parse(activated)["o"]);
            });
        }

        private static int OpenBox(JsonObject root, int prototypeId)
        {
            var state = States(root).FirstOrDefault(s => (int)s["i"] == prototypeId);
            if (state == null) return 0;
            state["s"] = Completed;
            // The box's prize: the discount the treasure quest holds (its d) goes to the player's gift discount (di).
            var discounts = Quest(root, q => (int)q["l"] == (int)state["l"])?["d"];
            var gift = States(root).FirstOrDefault(s => (int?)Quest(root, q => (int)q["l"] == (int)s["l"])?["c"] == GiftDiscount);
            if (discounts != null && gift != null) gift["di"] = discounts.DeepClone();
            return 1;
        }

        /// <summary>The days' prizes taken, or null (nothing taken) when a day has no prize waiting: taken already, or after today (lp d).</summary>
        private static JsonObject GiveLoyaltyPrize(JsonObject root, JsonArray days)
        {
            var resources = new JsonObject();
            var skillPoints = 0;
            var loyalty = User(root)["lp"]["p"] as JsonArray;
            var today = (int)User(root)["lp"]["d"];
            var prizes = days.Select(d => (root["staticData"]["lp"]["p"] as JsonArray).FirstOrDefault(p => (int)p["d"] == (int)d)).ToList();
            if (loyalty == null || prizes.Any(p => p == null || p["p"] == null || (int)p["d"] > today || (int)p["d"] > loyalty.Count || !(bool)loyalty[(int)p["d"] - 1])) return null;
            foreach (var day in prizes)
            {
                var prize = day["p"];
                loyalty[(int)day["d"] - 1] = false;
                Add(resources, prize["r"]);
                skillPoints += prize["s"] == null ? 0 : (int)prize["s"];
            }
            Give(root, resources);
            return new JsonObject { ["r"] = resources, ["s"] = skillPoints };
        }

        private static JsonObject ClaimChest(JsonObject root)
        {
            var chest = Chest(root);
            var now = DateTime.UtcNow;
            Give(root, chest["p"] == null ? null : chest["p"]["r"]);
            chest["c"] = (chest["c"] == null ? 0 : (int)chest["c"]) + 1;
            chest["l"] = World.Time(now);
            chest["t"] = World.Time(now.Add(ChestInterval));
            return new JsonObject { ["n"] = chest["t"].DeepClone(), ["p"] = chest["p"] == null ? null : chest["p"].DeepClone() };
        }

        private static int ReadAchievement(JsonObject root, int typeId, int level)
        {
            var achievements = User(root)["pd"]["a"] as JsonArray;
            var achievement = achievements == null ? null : achievements.FirstOrDefault(a => (int)a["i"] == typeId && (int)a["l"] == level);
            if (achievement == null || !(bool)achievement["a"]) return 0;
            achievement["r"] = true;
            achievement["a"] = false;
            var prize = new JsonObject();
            Add(prize, achievement["s"]);
            if (achievement["p"] != null) Add(prize, new JsonObject { ["g"] = achievement["p"].DeepClone() });
            Give(root, prize);
            return 1;
        }

        /// <summary>The receivers join the social ids sent a gift today (pd.fg s); those new to it (accepted) are answered.</summary>
        private static JsonArray SendGifts(JsonObject root, JsonArray receivers)
        {
            var sent = Gifts(root)["s"] as JsonArray;
            if (sent == null) Gifts(root)["s"] = sent = new JsonArray();
            var accepted = receivers.Select(r => (string)r).Where(r => !sent.Any(s => (string)s == r)).ToList();
            foreach (var receiver in accepted) sent.Add(receiver);
            return new JsonArray(accepted.Select(r => JsonValue.Create(r)).ToArray());
        }

        /// <summary>
        /// The named gifts (pd.fg g: f sender, r resources, i request id) are taken: their resources given, today's
        /// count (t) raised; AcceptFreeGiftsCmd.Output {r removed request ids, a the account, m removed on the client too}.
        /// </summary>
        private static JsonObject AcceptGifts(JsonObject root, JsonArray requestIds)
        {
            var gifts = Gifts(root)["g"].AsArray();
            var accepted = gifts.Where(g => requestIds.Any(i => (string)i == (string)g["i"])).ToList();
            foreach (var gift in accepted)
            {
                gifts.Remove(gift);
                Give(root, gift["r"]);
            }
            Gifts(root)["t"] = (Gifts(root)["t"] == null ? 0 : (int)Gifts(root)["t"]) + accepted.Count;
            return new JsonObject { ["r"] = new JsonArray(accepted.Select(g => g["i"].DeepClone()).ToArray()), ["a"] = User(root)["a"].DeepClone(), ["m"] = true };
        }

        private static JsonObject Gifts(JsonObject root)
        {
            return User(root)["pd"]["fg"].AsObject();
        }

        private static JsonObject User(JsonObject root)
        {
            return root["user"]["g"].AsObject();
        }

        private static JsonArray States(JsonObject root)
        {
            return User(root)["qd"]["q"].AsArray();
        }

        private static JsonNode Quest(JsonObject root, Func<JsonNode, bool> match)
        {
            return (root["signIn"]["q"] as JsonArray).FirstOrDefault(match);
        }

        private static JsonObject Chest(JsonObject root)
        {
            var chest = User(root)["ch"] as JsonObject;
            if (chest == null) User(root)["ch"] = chest = new JsonObject();
            return chest;
        }

        /// <summary>Adds the resources to the player's stored resources (a.r).</summary>
        private static void Give(JsonObject root, JsonNode resources)
        {
            Add(User(root)["a"]["r"].AsObject(), resources);
        }

        private static void Add(JsonObject to, JsonNode resources)
        {
            if (!(resources is JsonObject add)) return;
            foreach (var pair in add)
                to[pair.Key] = (to[pair.Key] == null ? 0 : World.Number(to[pair.Key])) + World.Number(pair.Value);
        }
    }
}
