// Stands in for the game server's black market and blue light, on the player's stored data (kept for the run):
// - BlackMarket.BuyItem (BuyBlackMarketItemCmd.Input {i type, b activate, c count}) takes the static item's price
//   (staticData.bk.i: p) times the count from the player's resources, stores the bought items in the user's
//   black market data (bm: l last item id, by items {d id, i type, t added, p bought}) unless they are activated
//   at once, and answers BuyBlackMarketItemCmd.Output {p price, r {b {u boost end}, c {g gems}}}.
// - BlackMarket.ActivateItem (ActivateBlackMarketItemCmd.Input {d item id, i type}) takes the named item, or the
//   oldest of the type, out of the stored items, gives the resources it holds (a kit's r, a chest's bb prize) and
//   answers ActivateBlackMarketItemCmd.Output {d item id, b {u boost end}, c {g gems}}; a boost ends its duration
//   (n: d seconds) from now; a VIP points item (v p) raises the stored VIP points and level. An item bought and used
//   at once gives its resources the same way. A chest's prize (bb p, or a bonus pack's (f) static fp by item id)
//   gives its resources and its regular troops (t t, to the stored td r).
// - bluelight.removebonus (RemoveBlueLightBonusCmd.Input {i event id, bi bonus}) takes the bonus out of the
//   stored blue light event (bl: d events by id, ob obtained bonuses).
// - BlackMarket.BuySkillPoints (Input: the count) takes the static skill point price (staticData.bk.s black crystals)
//   times the count from the player's resources and adds the points to the stored skill points (sa p).
// - EffectManager.ActivateEffectItem (ActivateEffectItemCmd.Input {i type, t target}) uses up the player's oldest stored
//   item of the type and answers the EffectItem its effect data (ed: e type, d seconds, p power) makes: {o player,
//   z target, t type, a active state {s 100 active, i the next state id (ef n), d until now + its seconds, v power,
//   c item type, l its duration}}; stored among the player's effects (ef s), in place of one of the same type and target.
// - EffectManager.RemoveFinishedStates: the stored effects with no next state (n) and no active one still running (a d) go.
// - BlackMarket.BuyExperience (Input: the next level): the experience the stored level still needs (staticData.ld p), at most
//   signIn z saleable_experience_max_count, for its gold price (times saleable_experience_crystal_price, at least
//   saleable_experience_min_price, up to tens) is taken from the stored resources and added to the stored experience (a x);
//   each level it reaches (a l) gives its prize (ld a: r resources, t t troops, s skill points); Output {Item1 gold, Item2 experience}.
// - BlackMarket.BuyCaravansCapacity / BlackMarket.BuyExtraFavoriteUsers (Input {i offer}): the static offer's (bk cc / eu:
//   r price, b boost) price is taken and its boost added to the stored caravan capacity percent boost (ad pb) / extra favourite
//   users (ku a), up to the static limit (ku c / a); the caravan capacity percent (ad p) rises with it, and the capacity
//   (ad c) is the static one (cc) at that percent.
// Replies are user replies under the next revision (QuestMethods.EditReply), so the client applies their output.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ShopMethods
    {
        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            var input = request == null ? null : request["o"] as JsonObject;
            switch (method)
            {
                case "BlackMarket.BuyItem":
                    reply = QuestMethods.EditReply(world, request, world.Edit(root => BuyItem(root, input)));
                    return true;
                case "BlackMarket.ActivateItem":
                    reply = QuestMethods.EditReply(world, request, world.Edit(root => ActivateItem(root, input)));
                    reply = QuestMethods.ResetDaily(world, request, reply);
                    return true;
                case "BlackMarket.BuySkillPoints":
                    world.Edit(root => BuySkillPoints(root, (int)request["o"]));
                    reply = QuestMethods.EditReply(world, request, null);
                    return true;
                case "EffectManager.ActivateEffectItem":
                    reply = QuestMethods.EditReply(world, request, world.Edit(root => ActivateEffect(root, world.PlayerId, input)));
                    return true;
                case "EffectManager.RemoveFinishedStates":
                    world.Edit(RemoveFinished);
                    reply = QuestMethods.EditReply(world, request, null);
                    return true;
                case "BlackMarket.BuyExperience":
                    reply = QuestMethods.EditReply(world, request, world.Edit(BuyExperience));
                    return true;
                case "BlackMarket.BuyCaravansCapacity":
                    world.Edit(root => Caravans(root, BuyBoost(root, "cc", Int(input, "i"), User(root)["ad"], "pb", "c")));
                    reply = QuestMethods.EditReply(world, request, null);
                    return true;
                case "BlackMarket.BuyExtraFavoriteUsers":
                    world.Edit(root => BuyBoost(root, "eu", Int(input, "i"), User(root)["ku"], "a", "a"));
                    reply = QuestMethods.EditReply(world, request, null);
                    return true;
                case "bluelight.removebonus":
                    world.Edit(root => RemoveBonus(root, input));
                    reply = QuestMethods.EditReply(world, request, null);
                    return true;
            }
            return false;
        }

        private static JsonObject BuyItem(JsonObject root, JsonObject input)
        {
            var typeId = Int(input, "i");
            var count = Math.Max(1, Int(input, "c"));
            var activate = input != null && input["b"] != null && (bool)input["b"];
            var item = Item(root, typeId);
            var price = new JsonObject();
            var itemPrice = item == null ? null : item["p"] as JsonObject;
            var resources = User(root)["a"]["r"].AsObject();
            if (itemPrice != null)
            {
                foreach (var pair in itemPrice)
                {
                    var value = (double)pair.Value * count;
                    price[pair.Key] = value;
                    resources[pair.Key] = World.Num((resources[pair.Key] == null ? 0 : World.Number(resources[pair.Key])) - value);
                }
            }
            if (activate) Gain(root, item);
            else
                for (var i = 0; i < count; i++) Store(root, typeId);
            return new JsonObject { ["p"] = price, ["r"] = Activation(item) };
        }

        private static JsonObject ActivateItem(JsonObject root, JsonObject input)
        {
            var typeId = Int(input, "i");
            var items = Items(Market(root));
            var stored = items.FirstOrDefault(i => input != null && input["d"] != null ? (long)i["d"] == (long)input["d"] : (int)i["i"] == typeId);
            if (stored != null) items.Remove(stored);
            Gain(root, Item(root, typeId));
            var reply = Activation(Item(root, typeId));
            if (stored != null) reply["d"] = stored["d"].DeepClone();
            return reply;
        }

        private static int BuySkillPoints(JsonObject root, int count)
        {
            World.AddResources(User(root)["a"]["r"], new JsonObject { ["b"] = (int)root["staticData"]["bk"]["s"] * count }, -1);
            var skills = User(root)["sa"];
            skills["p"] = (skills["p"] == null ? 0 : (int)skills["p"]) + count;
            return count;
        }

        private static JsonObject ActivateEffect(JsonObject root, long playerId, JsonObject input)
        {
            var typeId = Int(input, "i");
            var items = Items(Market(root));
            items.Remove(items.FirstOrDefault(i => (int)i["i"] == typeId));
            var data = Item(root, typeId)["ed"];
            var effects = User(root)["ef"].AsObject();
            var id = effects["n"] == null ? 1 : (long)effects["n"];
            effects["n"] = id + 1;
            var seconds = (double)data["d"];
            var effect = new JsonObject
            {
                ["o"] = playerId, ["z"] = (long)input["t"], ["t"] = data["e"].DeepClone(),
                ["a"] = new JsonObject
                {
                    ["s"] = 100, ["i"] = id, ["d"] = World.Time(DateTime.UtcNow.AddSeconds(seconds)), ["v"] = data["p"]?.DeepClone(),
                    ["c"] = typeId, ["l"] = TimeSpan.FromSeconds(seconds).ToString()
                }
            };
            var stored = effects["s"].AsArray();
            stored.Remove(stored.FirstOrDefault(e => (int)e["t"] == (int)effect["t"] && (long)e["z"] == (long)input["t"]));
            stored.Add(effect.DeepClone());
            return effect;
        }

        private static int RemoveFinished(JsonObject root)
        {
            var stored = User(root)["ef"]["s"].AsArray();
            foreach (var effect in stored.Where(e => e["n"] == null && (e["a"] == null || World.Passed(e["a"]["d"]))).ToList()) stored.Remove(effect);
            return 0;
        }

        private static JsonObject BuyExperience(JsonObject root)
        {
            var account = User(root)["a"];
            var levels = root["staticData"]["ld"];
            var level = (int)account["l"];
            var experience = Math.Min(World.Number(levels["p"][level]) - World.Number(account["x"]), World.Setting(root, "saleable_experience_max_count:"));
            var gold = Math.Ceiling(Math.Max(experience * World.Setting(root, "saleable_experience_crystal_price:"), World.Setting(root, "saleable_experience_min_price:")) / 10) * 10;
            World.AddResources(account["r"], new JsonObject { ["g"] = gold }, -1);
            account["x"] = World.Num(World.Number(account["x"]) + experience);
            for (; level < levels["p"].AsArray().Count && World.Number(levels["p"][level]) <= World.Number(account["x"]); level++)
            {
                var prize = levels["a"][(level + 1).ToString()];
                World.AddResources(account["r"], prize?["r"], 1);
                World.AddResources(User(root)["td"]["r"]["t"], prize?["t"]?["t"], 1);
                World.AddResources(User(root)["sa"], prize?["s"] == null ? null : new JsonObject { ["p"] = prize["s"].DeepClone() }, 1);
            }
            account["l"] = level;
            return new JsonObject { ["Item1"] = gold, ["Item2"] = experience };
        }

        /// <summary>The boost added (the stored one's rise).</summary>
        private static int BuyBoost(JsonObject root, string offers, int typeId, JsonNode stored, string key, string limit)
        {
            var offer = root["staticData"]["bk"][offers].AsArray().First(o => (int)o["i"] == typeId);
            World.AddResources(User(root)["a"]["r"], offer["r"], -1);
            var held = stored[key] == null ? 0 : (int)stored[key];
            stored[key] = Math.Min(held + (int)offer["b"], (int)root["staticData"]["ku"][limit]);
            return (int)stored[key] - held;
        }

        /// <summary>The stored caravan capacity percent (ad p) rises by the boost added, and the capacity (ad c) is the static one (cc) at that percent, rounded up, as the client's UpdateAcceleration sets them.</summary>
        private static int Caravans(JsonObject root, int added)
        {
            var construction = User(root)["ad"];
            construction["p"] = (construction["p"] == null ? 0 : (int)construction["p"]) + added;
            construction["c"] = Math.Ceiling(World.Number(root["staticData"]["cc"]) * (100 + (int)construction["p"]) / 100);
            return 0;
        }

        /// <summary>{b {u boost end: now + the item's boost seconds}, c {g no gems}}; no end for an item that is no boost.</summary>
        private static JsonObject Activation(JsonNode item)
        {
            var boost = item == null ? null : item["n"];
            var until = boost == null || boost["d"] == null ? null : World.Time(DateTime.UtcNow.AddSeconds((double)boost["d"]));
            var result = new JsonObject { ["b"] = new JsonObject(), ["c"] = new JsonObject { ["g"] = new JsonArray() } };
            if (until != null) result["b"]["u"] = until;
            return result;
        }

        /// <summary>
        /// The resources an item used gives (a kit's r.r, a chest's prize: a blue-light chest's bb.p or a bonus pack's
        /// static staticData.bk.fp by the item's id, its r) go to the player's stored resources, the prize's regular
        /// troops (t.t) to the stored troops (td.r.t); VIP points (v.p) to the stored VIP data
        /// (vd: p points, l the highest static level (staticData.vd.l) they reach).
        /// </summary>
        private static void Gain(JsonObject root, JsonNode item)
        {
            var resources = User(root)["a"]["r"].AsObject();
            var prize = item?["bb"]?["p"] ?? (item?["f"] == null ? null : root["staticData"]["bk"]["fp"][item["i"].ToString()]);
            foreach (var gain in new[] { item?["r"]?["r"], prize?["r"] })
            {
                if (!(gain is JsonObject add)) continue;
                foreach (var pair in add)
                    resources[pair.Key] = World.Num((resources[pair.Key] == null ? 0 : World.Number(resources[pair.Key])) + (double)pair.Value);
            }
            var troops = User(root)["td"]["r"]["t"].AsObject();
            if (prize?["t"]?["t"] is JsonObject prizeTroops)
                foreach (var pair in prizeTroops)
                    troops[pair.Key] = World.Num((troops[pair.Key] == null ? 0 : World.Number(troops[pair.Key])) + (double)pair.Value);
            if (item?["v"]?["p"] == null) return;
            var vip = User(root)["vd"] as JsonObject;
            if (vip == null) User(root)["vd"] = vip = new JsonObject();
            var points = (vip["p"] == null ? 0 : (int)World.Number(vip["p"])) + (int)item["v"]["p"];
            vip["p"] = points;
            vip["l"] = root["staticData"]["vd"]["l"].AsArray().Where(l => (int)l["p"] <= points).Max(l => (int)l["l"]);
        }

        private static int RemoveBonus(JsonObject root, JsonObject input)
        {
            var events = User(root)["bl"] == null ? null : User(root)["bl"]["d"] as JsonObject;
            var state = events == null || input == null ? null : events[((long)input["i"]).ToString()];
            var bonuses = state == null ? null : state["ob"] as JsonArray;
            var bonus = bonuses == null ? null : bonuses.FirstOrDefault(b => (int)b == Int(input, "bi"));
            if (bonus != null) bonuses.Remove(bonus);
            return 0;
        }

        private static JsonNode Item(JsonObject root, int typeId)
        {
            var items = root["staticData"]["bk"]["i"] as JsonArray;
            return items == null ? null : items.FirstOrDefault(i => (int)i["i"] == typeId);
        }

        /// <summary>An item of the type joins the player's stored items (bm by) under the next stored item id (bm l).</summary>
        internal static void Store(JsonObject root, int typeId)
        {
            var market = Market(root);
            var id = (market["l"] == null ? 0 : (long)market["l"]) + 1;
            market["l"] = id;
            Items(market).Add(new JsonObject { ["d"] = id, ["i"] = typeId, ["t"] = World.Now(), ["p"] = true });
        }

        private static JsonObject User(JsonObject root)
        {
            return root["user"]["g"].AsObject();
        }

        private static JsonObject Market(JsonObject root)
        {
            var market = User(root)["bm"] as JsonObject;
            if (market == null) User(root)["bm"] = market = new JsonObject();
            return market;
        }

        private static JsonArray Items(JsonObject market)
        {
            var items = market["by"] as JsonArray;
            if (items == null) market["by"] = items = new JsonArray();
            return items;
        }

        private static int Int(JsonObject input, string key)
        {
            return input == null || input[key] == null ? 0 : (int)input[key];
        }
    }
}
