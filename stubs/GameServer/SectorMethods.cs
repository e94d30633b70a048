// Stands in for the game server's sector, troop and hero methods, each reply shaped like the client
// command's Output and built from the request, the static data and the stored player (changes kept
// in memory for the run, World.Edit):
// - BuyBoost (Input {t type, i object, l level, p price, b item}): Output {r price}; a building's or technology's
//   construction ends now (priced from its time left and the data's boost prices) or sooner by the item's seconds,
//   a daily quest's deadline (t 10) likewise, under a revision past the reply's; other boosts cost the price asked
//   (none for an item); the price and the item are taken from the stored player.
// - BuyConstructionWorker: Output {r price}, the static extra-worker price (sc p) for the stored worker count, taken
//   from the stored resources.
// - RepairBuilding (Input {i building}): Output {s start, f finish}, now and now plus the level's repair seconds,
//   stored as the broken building's construction.
// - UpgradeRobot (Input {o robot, l new type}): Output {o robot, p price}, the stored robot as the new type under its first
//   level's construction from now, for that level's price less the price of the robot's own level (each resource by
//   itself); stored, and the price taken from the stored resources.
// - BlackMarket.Buy (Input {i type, n count or part}): Output {p price}, a drawing's price per part or the
//   black market's troop price times the count; a drawing part's price is taken and the part stored (dd d).
// - StartConversionJob (Input {i type, f factor}): Output {j job, p price}, the job type's price (times the
//   factor for the instant one) and, for a timed one, the job with its times from now.
// - CheckUserNameNotTaken (the name): Output {i invalid, t taken, a alternatives}: taken when a sector has it.
// - SetSectorNameForItem (Input {n name, b buy the item}) and SetAvatar (Input {a avatar}): stored; the rename takes
//   the rename item's price when bought with it, bumps the revision and hands the refreshed user back (ResponseDto g,
//   standing at its stored normalization time, the sign-in), so the new name replaces the placeholder.
// - SetRaceAndGender (Input: the hero type): stored, and one change-of-hero item (902) is used up.
// - CancelBuy (Input {t type, i object}): Output {c compensation, b blocks}, four fifths of the cancelled level's price
//   and its blocks; the stored construction is dropped (a first building's with the building) and the compensation paid.
// - Any request's producer collections (RequestDto e, ApplyClicks) move to the stored resources.
// - BuyResurrection / BuyFreeResurrection (Input {t troops}): the troops taken from the stored losses (paid
//   td o, free td e, the latest first); Output {p price (signIn rp per troop for paid ones), t troops, i losses}.
// - SendUnit (UnitSendCmd.Input {o owner, t target, u target type, ti troops, di trading}): the Unit with a new
//   id, moving forward from now (the bunker time for a bunker order), the bunker unit moving back home for a
//   return from the player's bunker, or pending departure back for any other return; stored as UnitSendCmd.Edit
//   changes the client's: the march among the player's marches (wd u), its troops (less those from the bunker, bt) or
//   resources (di r) taken from the stored ones, a robbery at a player counted (wd r, d); troops to the bunker stand in
//   the stored bunker unit at once (the bunker time), troops back from it leave it for the sector, and a return
//   leaves the unit standing at the target.
// - CancelUnit, UnitReturnInstantly, UnitReturnBoost, UnitManager.ApplyMovementBoost: from the stored
//   march's times (the stored player's marches leave at sign-in, Depart); a stored march's change raises the
//   revision past the reply's, so the next refresh carries it.
// - ImproveSkill (Input {i type}): Output {s skill} with its level and times from now; DiscardPoints (Input {i points
//   by skill type}; Output {p price by attempt}) and DiscardPointsByItem (Output {p removed item, -1 for the free one}).
// - Gems (stored ed: g storage, a active gems, l open slots, s slot count, n next gem id): ActivateGem (Input {g gem,
//   s slot}) moves the gem from storage into the slot; BreakGem (Input {i gem}) takes it out of its slot, back to storage
//   when the sign-in's unit settings (us h, lg) allow extracting its level, destroyed otherwise; RemoveGem (Input {g gem,
//   i item type}) takes it back to storage and uses up the extractor item; BuyGemSlot (Input {i slot}) opens the slot
//   (one more than the stored count, the settings' f at first) and uses up a slot activator (800): Output true;
//   UpgradeGem (Input {g two gem ids}) merges the two into one a level up under the next gem id: Output {g the stored
//   gems, p no price (the static data prices no crafting)}.
// Replies without a value leave "o" out.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class SectorMethods
    {
        private static long _nextUnitId = 1;
        private static long _nextJobId = 1;

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            var input = request == null ? null : request["o"];
            switch (method)
            {
                case "BuyConstructionWorker": reply = BuyConstructionWorker(world, request); return true;
                case "BuyBoost": reply = BuyBoost(world, request, (JsonObject)input); return true;
                case "RepairBuilding": reply = RepairBuilding(world, request, (JsonObject)input); return true;
                case "UpgradeRobot": reply = UpgradeRobot(world, request, (JsonObject)input); return true;
                case "BlackMarket.Buy": reply = BuyOffer(world, request, (JsonObject)input); return true;
                case "StartConversionJob": reply = StartConversionJob(world, request, (JsonObject)input); return true;
                case "CheckUserNameNotTaken": reply = CheckName(world, (string)input); return true;
                case "SetSectorNameForItem": reply = SetSectorName(world, request, (JsonObject)input); return true;
                case "SetAvatar":
                    world.Edit(root => root["user"]["g"]["sd"]["a"] = (string)input["a"]);
                    reply = GameMethods.UserReply(request, null); return true;
                case "SetRaceAndGender": reply = SetCharacter(world, request, (int)input); return true;
                case "CancelBuy": reply = CancelBuy(world, request, (JsonObject)input); return true;
                case "BuyResurrection": reply = Resurrect(world, request, (JsonObject)input, "o", true); return true;
                case "BuyFreeResurrection": reply = Resurrect(world, request, (JsonObject)input, "e", false); return true;
                case "SendUnit": reply = SendUnit(world, request, (JsonObject)input); return true;
                case "CancelUnit": reply = CancelUnit(world, request, (JsonObject)input); return true;
                case "UnitReturnInstantly": reply = ReturnInstantly(world, request, (JsonObject)input); return true;
                case "UnitReturnBoost": reply = ReturnBoost(world, request, (JsonObject)input); return true;
                case "UnitManager.ApplyMovementBoost": reply = MovementBoost(world, request, (JsonObject)input); return true;
                case "ImproveSkill": reply = ImproveSkill(world, request, (JsonObject)input); return true;
                case "DiscardPoints": reply = DiscardPoints(world, request, (JsonObject)input, false); return true;
                case "DiscardPointsByItem": reply = DiscardPoints(world, request, (JsonObject)input, true); return true;
                case "ActivateGem": reply = ActivateGem(world, request, (JsonObject)input); return true;
                case "BreakGem": reply = BreakGem(world, request, (JsonObject)input); return true;
                case "RemoveGem": reply = RemoveGem(world, request, (JsonObject)input); return true;
                case "BuyGemSlot": reply = BuyGemSlot(world, request, (JsonObject)input); return true;
                case "UpgradeGem": reply = UpgradeGem(world, request, (JsonObject)input); return true;
            }
            return false;
        }

        private static string BuyConstructionWorker(World world, JsonObject request)
        {
            var prices = world.Get("staticData")["sc"]["p"] as JsonArray;
            var price = world.Edit(root =>
            {
                var construction = root["user"]["g"]["ad"].AsObject();
                var count = construction["w"] == null ? 1 : (int)construction["w"];
                if (count > prices.Count) return null;
                construction["w"] = count + 1;
                World.AddResources(root["user"]["g"]["a"]["r"], prices[count - 1], -1);
                World.Revise(root, request);
                return prices[count - 1].DeepClone();
            });
            if (price == null) return World.Fault(-1, "No more construction workers to buy");
            return GameMethods.UserReply(request, new JsonObject { ["r"] = price });
        }

        private static string RepairBuilding(World world, JsonObject request, JsonObject input)
        {
            var id = (long)input["i"];
            var now = DateTime.UtcNow;
            // Stored: the broken building under repair (it stands repaired when the repair ends, as the client finishes it).
            var repair = world.Edit(root =>
            {
                var building = SceneObject(root, false, "i", id);
                var levels = building == null ? null : Type(world, (int)building["t"])?["bi"]?["lc"] as JsonArray;
                if (levels == null) return null;
                var level = (int)building["c"]["l"];
                var seconds = levels[level - 1]["t"] == null ? 0 : (double)levels[level - 1]["t"];
                building["c"]["s"] = World.Time(now);
                building["c"]["f"] = World.Time(now.AddSeconds(seconds));
                World.Revise(root, request);
                return new JsonObject { ["s"] = building["c"]["s"].DeepClone(), ["f"] = building["c"]["f"].DeepClone() };
            });
            return repair == null ? World.Fault(-1, "No building " + id + " to repair") : GameMethods.UserReply(request, repair);
        }

        private static string UpgradeRobot(World world, JsonObject request, JsonObject input)
        {
            var id = (long)input["o"];
            var typeId = (int)input["l"];
            var now = DateTime.UtcNow;
            // Stored: the robot of the new type at level 0 under construction (the client finishes it), and the price taken.
            var upgrade = world.Edit(root =>
            {
                var robot = SceneObject(root, false, "i", id);
                var own = robot == null ? null : world.LevelInfo((int)robot["t"], (int)robot["c"]["l"]);
                var first = world.LevelInfo(typeId, 1);
                if (own == null || first == null) return null;
                var price = Scale(first["p"], 1);
                foreach (var pair in own["p"].AsObject())
                    price[pair.Key] = (price[pair.Key] == null ? 0 : (double)price[pair.Key]) - World.Number(pair.Value);
                var seconds = first["c"] == null ? 0 : (double)first["c"];
                robot["t"] = typeId;
                robot["c"] = new JsonObject { ["l"] = 0, ["s"] = World.Time(now), ["f"] = World.Time(now.AddSeconds(seconds)) };
                World.AddResources(root["user"]["g"]["a"]["r"], price, -1);
                World.Revise(root, request);
                return new JsonObject { ["o"] = robot.DeepClone(), ["p"] = price };
            });
            return upgrade == null ? World.Fault(-1, "No robot " + id + " to upgrade to type " + typeId) : GameMethods.UserReply(request, upgrade);
        }

        private static string BuyOffer(World world, JsonObject request, JsonObject input)
        {
            var typeId = (int)input["i"];
            var count = (int)input["n"];
            var type = Type(world, typeId);
            if (type != null && type["di"] != null)
            {
                // Stored: the price taken, the part (n, from 0) counted in the stored drawing (dd d), a new drawing at its first part.
                world.Edit(root =>
                {
                    World.AddResources(root["user"]["g"]["a"]["r"], type["di"]["c"], -1);
                    var drawings = root["user"]["g"]["dd"]["d"].AsArray();
                    var drawing = drawings.FirstOrDefault(d => (int)d["t"] == typeId);
                    if (drawing == null)
                    {
                        var none = new JsonArray();
                        for (var i = 0; i < (int)type["di"]["p"]; i++) none.Add(0);
                        drawings.Add(drawing = new JsonObject { ["i"] = -1, ["t"] = typeId, ["c"] = new JsonObject { ["l"] = 0 }, ["d"] = new JsonObject { ["p"] = none } });
                    }
                    drawing["d"]["p"][count] = (int)drawing["d"]["p"][count] + 1;
                    World.Revise(root, request);
                    return drawing;
                });
                return GameMethods.UserReply(request, new JsonObject { ["p"] = type["di"]["c"].DeepClone() });
            }
            foreach (var offer in world.Get("staticData")["bk"]["a"].AsArray())
            {
                if ((int)offer["t"] == typeId) return GameMethods.UserReply(request, new JsonObject { ["p"] = Scale(offer["p"], count) });
            }
            return World.Fault(-1, "Type " + typeId + " is not sold at the black market");
        }

        private static string StartConversionJob(World world, JsonObject request, JsonObject input)
        {
            var typeId = (int)input["i"];
            var factor = input["f"] == null ? 1 : (int)input["f"];
            foreach (var jobType in world.Get("staticData")["bc"]["t"].AsArray())
            {
                if ((int)jobType["i"] != typeId) continue;
                var hours = jobType["d"] == null ? 0 : (double)jobType["d"];
                if (hours <= 0) return GameMethods.UserReply(request, new JsonObject { ["p"] = Scale(jobType["c"], factor) });
                var now = DateTime.UtcNow;
                return GameMethods.UserReply(request, new JsonObject
                {
                    ["j"] = new JsonObject
                    {
                        ["i"] = _nextJobId++, ["t"] = typeId, ["s"] = World.Time(now), ["f"] = World.Time(now.AddHours(hours)),
                        ["c"] = jobType["c"].DeepClone(), ["o"] = jobType["o"].DeepClone(), ["r"] = jobType["t"].DeepClone()
                    },
                    ["p"] = jobType["c"].DeepClone()
                });
            }
            return World.Fault(-1, "No conversion job type " + typeId);
        }

        private static string CheckName(World world, string name)
        {
            var taken = name == (string)world.Get("user")["g"]["sd"]["i"];
            foreach (var pair in world.Get("otherUsers").AsObject())
            {
                if (pair.Value["sd"] != null && (string)pair.Value["sd"]["i"] == name) taken = true;
            }
            return new JsonObject { ["i"] = false, ["t"] = taken, ["a"] = new JsonArray() }.ToJsonString();
        }

        /// <summary>Stores the name, bumps the revision and answers with the refreshed user's game data (ResponseDto g).</summary>
        private static string SetSectorName(World world, JsonObject request, JsonObject input)
        {
            var gameData = world.Edit(root =>
            {
                var data = root["user"]["g"].AsObject();
                data["sd"]["i"] = (string)input["n"];
                // Bought with the rename (b): the rename item's price is taken from the stored gold.
                if (input["b"] != null && (bool)input["b"])
                    data["a"]["r"]["g"] = (double)data["a"]["r"]["g"] - (double)Item(world, 900)["p"]["g"];
                var known = request["r"] == null ? 0 : (long)request["r"];
                data["r"] = Math.Max(known, data["r"] == null ? 0 : (long)data["r"]) + 1;
                return data.DeepClone();
            });
            var reply = JsonNode.Parse(GameMethods.UserReply(request, null)).AsObject();
            reply["v"] = gameData["r"].DeepClone();
            reply["g"] = gameData;
            return reply.ToJsonString();
        }

        /// <summary>The hero type is stored (ap r) and one change-of-hero item (902) is used up.</summary>
        private static string SetCharacter(World world, JsonObject request, int typeId)
        {
            world.Edit(root =>
            {
                var data = root["user"]["g"].AsObject();
                data["ap"] = new JsonObject { ["r"] = typeId };
                var items = data["bm"]["by"].AsArray();
                foreach (var item in items)
                {
                    if ((int)item["i"] != 902) continue;
                    items.Remove(item);
                    break;
                }
                return data;
            });
            return GameMethods.UserReply(request, null);
        }

        /// <summary>
        /// CancelBuyCmd.Output {c compensation, b construction blocks}: four fifths of the price of the level being
        /// cancelled, the one after the object's stored level (0 for an object the stored sector does not hold yet), and
        /// that level's construction blocks. Stored: the construction is gone (a building under its first one with it),
        /// and the compensation is added to the stored resources.
        /// </summary>
        private static string CancelBuy(World world, JsonObject request, JsonObject input)
        {
            var typeId = (int)input["t"];
            var id = (long)input["i"];
            var reply = world.Edit(root =>
            {
                var so = SceneObject(root, Type(world, typeId)?["bi"] == null, "i", id);
                var level = so == null ? 0 : (int)so["c"]["l"];
                var levelInfo = world.LevelInfo(typeId, level + 1);
                if (levelInfo == null) return null;
                if (so != null && level == 0 && so["b"] != null) so.Parent.AsArray().Remove(so);
                else if (so != null) so["c"] = new JsonObject { ["l"] = level };
                var compensation = Scale(levelInfo["p"], 0.8);
                World.AddResources(root["user"]["g"]["a"]["r"], compensation, 1);
                World.Revise(root, request);
                return new JsonObject { ["c"] = compensation, ["b"] = levelInfo["b"] == null ? 0 : (int)levelInfo["b"] };
            });
            if (reply == null) return World.Fault(-1, "No type " + typeId + " to cancel in the static data");
            return GameMethods.UserReply(request, reply);
        }

        /// <summary>
        /// BuyBoostCmd.Output {r price} for a boost (Input {t boost type, i object, l level, b item, p price}). A building's or
        /// technology's (t 0, 1: the stored object by id, a technology by type) construction of the requested level ends now
        /// for gold, priced from the time left as the data's boost prices run (BoostGold), or sooner by the item's seconds;
        /// a daily quest's (t 10, i quest id) deadline moves to now for gold or sooner by the item's seconds; other boosts, whose
        /// times the stand-in does not store, cost the price asked, as the daily quest's does. Stored: the construction's times,
        /// the quest's deadline, the price taken from the stored resources, the item used up.
        /// </summary>
        private static string BuyBoost(World world, JsonObject request, JsonObject input)
        {
            var boostType = (int)input["t"];
            var item = input["b"] == null ? null : Item(world, (int)input["b"]);
            var staticData = world.Get("staticData");
            var price = world.Edit(root =>
            {
                var data = root["user"]["g"];
                var cost = item != null || input["p"] == null ? new JsonObject() : input["p"].DeepClone();
                var so = boostType > 1 || input["i"] == null ? null : SceneObject(root, boostType == 1, boostType == 1 ? "t" : "i", (long)input["i"]);
                var level = so == null ? 0 : (int)so["c"]["l"];
                if (so != null && so["c"]["f"] != null && input["l"] != null && (int)input["l"] == level + 1)
                {
                    var now = DateTime.UtcNow;
                    var finish = DateTime.Parse((string)so["c"]["f"]).ToUniversalTime();
                    var levelInfo = world.LevelInfo((int)so["t"], level + 1);
                    if (item == null) cost = new JsonObject { ["g"] = BoostGold(staticData, finish - now, levelInfo?["a"] != null && (bool)levelInfo["a"]) };
                    var seconds = item == null ? (finish - now).TotalSeconds : (double)item["b"]["d"];
                    if (finish.AddSeconds(-seconds) > now && so["c"]["s"] != null)
                        so["c"]["s"] = World.Time(DateTime.Parse((string)so["c"]["s"]).ToUniversalTime().AddSeconds(-seconds));
                    so["c"]["f"] = World.Time(finish.AddSeconds(-seconds) > now ? finish.AddSeconds(-seconds) : now);
                }
                // A daily quest's (BoostTypeId.DailyQuest) deadline: sooner by the item's seconds, now at the latest (for gold, now).
                var quest = boostType != 10 ? null : data["qd"]["q"].AsArray().FirstOrDefault(q => (int)q["l"] == (int)input["i"] && q["d"] != null);
                if (quest != null)
                {
                    var deadline = DateTime.Parse((string)quest["d"]).ToUniversalTime().AddSeconds(item == null ? 0 : -(double)item["b"]["d"]);
                    quest["d"] = World.Time(item != null && deadline > DateTime.UtcNow ? deadline : DateTime.UtcNow);
                    // The reply's revision, then the quest's change after it, so the next refresh (AutoRefresh) carries it.
                    World.Revise(root, request);
                }
                World.AddResources(data["a"]["r"], cost, -1);
                var items = data["bm"]["by"].AsArray();
                var used = item == null ? null : items.FirstOrDefault(owned => (int)owned["i"] == (int)item["i"]);
                if (used != null) items.Remove(used);
                World.Revise(root, request);
                return cost;
            });
            return GameMethods.UserReply(request, new JsonObject { ["r"] = price });
        }

        /// <summary>
        /// The gold a construction's time left costs (ShopWrapperReadOnly.GetInstantObjectBoostPrice): nothing within the free
        /// five minutes; past them, the hours times the data's price per hour at those hours (ph over the hours ih, through the
        /// next point's parabola), within the data's least and most price (mp, xp, rounded up to fives between) and the boost
        /// limit (bmx); an additional level has no most price nor limit.
        /// </summary>
        private static double BoostGold(JsonNode staticData, TimeSpan left, bool additional)
        {
            if (left.TotalMinutes - 5 < 0.01) return 0;
            var hours = (left - TimeSpan.FromMinutes(5)).TotalHours;
            var x = staticData["ih"].AsArray().Select(World.Number).ToArray();
            var y = staticData["ph"].AsArray().Select(World.Number).ToArray();
            var perHour = hours <= x[0] ? y[0] : y[y.Length - 1];
            for (var i = 1; i < y.Length && hours > x[0] && hours < x[x.Length - 1]; i++)
            {
                if (hours > x[i]) continue;
                if (i == y.Length - 1) perHour = (hours - x[i - 1]) * (y[i] - y[i - 1]) / (x[i] - x[i - 1]) + y[i - 1];
                else
                {
                    var a = ((y[i + 1] - y[i - 1]) * (x[i] - x[i - 1]) - (y[i] - y[i - 1]) * (x[i + 1] - x[i - 1]))
                        / ((x[i + 1] * x[i + 1] - x[i - 1] * x[i - 1]) * (x[i] - x[i - 1]) - (x[i] * x[i] - x[i - 1] * x[i - 1]) * (x[i + 1] - x[i - 1]));
                    var b = (y[i] - y[i - 1] - a * (x[i] * x[i] - x[i - 1] * x[i - 1])) / (x[i] - x[i - 1]);
                    perHour = a * hours * hours + b * hours + y[i - 1] - a * x[i - 1] * x[i - 1] - b * x[i - 1];
                }
                break;
            }
            var price = perHour * hours;
            var least = World.Number(staticData["mp"]);
            var most = additional ? double.MaxValue : World.Number(staticData["xp"]);
            price = price < least ? least : price > most ? most : Math.Ceiling(price / 5) * 5;
            var limit = (int)staticData["bmx"];
            return !additional && limit > 0 ? Math.Min(price, limit) : price;
        }

        /// <summary>
        /// The producers' collections a request carries (RequestDto e: [{c click id, i building, r resources}]): stored, the
        /// resources move from the building's storage (b s) to the account, the building was collected now (b c) and the
        /// sector's last click id (sd c) is the latest one.
        /// </summary>
        public static void ApplyClicks(World world, JsonObject request)
        {
            var clicks = request == null ? null : request["e"] as JsonArray;
            if (clicks == null) return;
            world.Edit(root =>
            {
                var data = root["user"]["g"];
                foreach (var click in clicks)
                {
                    var building = SceneObject(root, false, "i", (long)click["i"]);
                    if (building?["b"]?["s"] != null) World.AddResources(building["b"]["s"], click["r"], -1);
                    if (building != null) building["b"]["c"] = World.Now();
                    World.AddResources(data["a"]["r"], click["r"], 1);
                    var last = data["sd"]["c"] == null ? 0 : (long)World.Number(data["sd"]["c"]);
                    if (click["c"] != null) data["sd"]["c"] = Math.Max(last, (long)click["c"]);
                }
                return data;
            });
        }

        private static string Resurrect(World world, JsonObject request, JsonObject input, string lossesKey, bool paid)
        {
            var troops = input["t"]["t"].AsObject();
            var prices = world.Get("signIn")["rp"] as JsonObject;
            var gold = 0.0;
            var losses = world.Edit(root =>
            {
                var list = root["user"]["g"]["td"][lossesKey].AsArray();
                foreach (var pair in troops)
                {
                    var count = (long)pair.Value;
                    if (paid) gold += (double)prices[pair.Key] * count;
                    for (var i = list.Count - 1; i >= 0 && count > 0; i--)
                    {
                        var byType = list[i]["l"]["t"].AsObject();
                        if (byType[pair.Key] == null) continue;
                        var taken = Math.Min((long)byType[pair.Key], count);
                        if (taken == (long)byType[pair.Key]) byType.Remove(pair.Key);
                        else byType[pair.Key] = (long)byType[pair.Key] - taken;
                        count -= taken;
                    }
                }
                return list.DeepClone();
            });
            return GameMethods.UserReply(request, new JsonObject
            {
                ["p"] = paid ? new JsonObject { ["g"] = gold } : new JsonObject(),
                ["t"] = input["t"].DeepClone(),
                ["i"] = losses
            });
        }

        /// <summary>
        /// The Unit the client reads: a new id, the request's owner, target and payloads; a return (order 9)
        /// from the player's own bunker is the bunker unit (order 7) moving back home from now in the static
        /// bunker time, any other return waits to depart back now, any other order moves forward from now
        /// (to the bunker in the static bunker time, elsewhere in the stand-in's march time of ten minutes).
        /// </summary>
        private static string SendUnit(World world, JsonObject request, JsonObject input)
        {
            var order = input["ti"] == null ? 0 : (int)input["ti"]["o"];
            var now = DateTime.UtcNow;
            var travel = order == 7 || order == 9 ? TimeSpan.Parse((string)world.Get("staticData")["bts"]) : TimeSpan.FromMinutes(10);
            var unit = new JsonObject
            {
                ["i"] = _nextUnitId++,
                ["o"] = input["o"].DeepClone(),
                ["t"] = input["t"].DeepClone(),
                ["u"] = input["u"] == null ? 0 : input["u"].DeepClone()
            };
            var fromBunker = order == 9 && input["t"].ToString() == input["o"].ToString();
            if (fromBunker) unit["sb"] = new JsonObject { ["d"] = World.Time(now), ["a"] = World.Time(now + travel), ["o"] = travel.ToString() };
            else if (order == 9) unit["sr"] = new JsonObject { ["d"] = World.Time(now) };
            else unit["sf"] = new JsonObject { ["d"] = World.Time(now), ["a"] = World.Time(now + travel), ["o"] = travel.ToString() };
            if (input["ti"] != null) unit["pt"] = input["ti"].DeepClone();
            if (fromBunker) unit["pt"]["o"] = 7;
            if (input["di"] != null) unit["pd"] = input["di"].DeepClone();
            world.Edit(root =>
            {
                // The stored player's data changes as UnitSendCmd.Edit changes the client's, so the next refresh carries it.
                var data = root["user"]["g"];
                var units = data["wd"]["u"].AsArray();
                var sector = data["td"]["r"]["t"];
                var troops = input["ti"]?["t"]["t"];
                // The unit standing at a target (in its sector); the player's own is the bunker unit (UnitWrapper.FindInBunkerUnit).
                Func<JsonNode, JsonNode, JsonNode> standingAt = (owner, target) => units.FirstOrDefault(u => u["ss"] != null && u["o"].ToString() == owner.ToString() && u["t"].ToString() == target.ToString());
                var bunker = standingAt(data.Parent["i"], data.Parent["i"]);
                if (input["di"] != null) World.AddResources(data["a"]["r"], input["di"]["r"], -1);
                if (input["bt"] != null) TakeFromUnit(units, bunker, input["bt"]["t"]);
                if (order == 7)
                {
                    // The bunker time is the static one, so the troops stand in the stored bunker unit (the first one is this unit).
                    AddTroops(sector, troops, -1);
                    if (bunker == null) units.Add(new JsonObject { ["i"] = unit["i"].DeepClone(), ["o"] = unit["o"].DeepClone(), ["t"] = unit["t"].DeepClone(), ["u"] = 0, ["ss"] = new JsonObject(), ["pt"] = new JsonObject { ["o"] = 7, ["t"] = new JsonObject { ["t"] = troops.DeepClone() } } });
                    else AddTroops(bunker["pt"]["t"]["t"], troops, 1);
                }
                else if (fromBunker)
                {
                    TakeFromUnit(units, bunker, troops);
                    AddTroops(sector, troops, 1);
                }
                else
                {
                    // A return leaves the unit standing at the target (UnitWrapper.Sent); any other march takes its troops from the sector, less those from the bunker.
                    var standing = standingAt(unit["o"], unit["t"]);
                    if (order == 9 && standing != null) TakeFromUnit(units, standing, troops);
                    else if (troops != null)
                    {
                        AddTroops(sector, troops, -1);
                        if (input["bt"] != null) AddTroops(sector, input["bt"]["t"], 1);
                    }
                    if (order == 2 && (int)unit["u"] != 1 && !units.Any(u => u["ss"] != null && (int)u["pt"]["o"] == 3 && u["t"].ToString() == unit["t"].ToString()))
                        UseRobbery(data["wd"], (int)root["staticData"]["ku"]["r"], now);
                    units.Add(unit.DeepClone());
                }
                World.Revise(root, request);
                return unit;
            });
            return GameMethods.UserReply(request, unit);
        }

        /// <summary>Adds the troops (count by type) to the held ones times the factor; a type that runs out is dropped.</summary>
        private static void AddTroops(JsonNode held, JsonNode troops, int factor)
        {
            World.AddResources(held, troops, factor);
            foreach (var type in held.AsObject().Where(t => World.Number(t.Value) == 0).Select(t => t.Key).ToList()) held.AsObject().Remove(type);
        }

        /// <summary>Takes the troops out of the standing unit (the bunker's); an emptied unit goes.</summary>
        private static void TakeFromUnit(JsonArray units, JsonNode standing, JsonNode troops)
        {
            if (standing == null) return;
            AddTroops(standing["pt"]["t"]["t"], troops, -1);
            if (standing["pt"]["t"]["t"].AsObject().Count == 0) units.Remove(standing);
        }

        /// <summary>
        /// One robbery used up as UnitWrapper.DecRobberyCounter does (wd r left, wd d the next one's date): none left and a date
        /// pending refuses it, none left without a date starts again from the limit; below the limit a robbery comes back
        /// 24 / limit hours after the pending date (or now), and a pending date still to come stays.
        /// </summary>
        private static void UseRobbery(JsonNode world, int limit, DateTime now)
        {
            var left = world["r"] == null ? 0 : (int)world["r"];
            var pending = world["d"] == null ? (DateTime?)null : DateTime.Parse((string)world["d"]).ToUniversalTime();
            if (left <= 0 && pending != null) return;
            if (left <= 0) left = limit;
            world["r"] = left = Math.Max(0, left - 1);
            if (left >= limit) world["d"] = null;
            else if (pending == null || pending <= now) world["d"] = World.Time((pending ?? now).AddHours(24.0 / limit));
        }

        /// <summary>A cancelled march turns back now and takes as long back as it went.</summary>
        private static string CancelUnit(World world, JsonObject request, JsonObject input)
        {
            var found = EditUnit(world, request, input["i"], unit =>
            {
                var now = DateTime.UtcNow;
                var departure = DateTime.Parse((string)unit["sf"]["d"]).ToUniversalTime();
                unit["sb"] = new JsonObject { ["d"] = World.Time(now), ["a"] = World.Time(now + (now - departure)), ["o"] = (now - departure).ToString() };
                unit.Remove("sf");
                return unit;
            });
            return found == null ? World.Fault(-1, "No unit " + input["i"]) : GameMethods.UserReply(request, null);
        }

        /// <summary>Back at once for the static price per hour left (whole hours).</summary>
        private static string ReturnInstantly(World world, JsonObject request, JsonObject input)
        {
            var now = DateTime.UtcNow;
            var hoursLeft = 0.0;
            EditUnit(world, request, input["i"], unit =>
            {
                if (unit["sb"] != null) hoursLeft = Math.Max(0, (DateTime.Parse((string)unit["sb"]["a"]).ToUniversalTime() - now).TotalHours);
                unit["sb"] = new JsonObject { ["d"] = World.Time(now), ["a"] = World.Time(now) };
                return unit;
            });
            return GameMethods.UserReply(request, new JsonObject
            {
                ["p"] = Scale(world.Get("staticData")["ir"], Math.Ceiling(hoursLeft)),
                ["a"] = World.Time(now)
            });
        }

        /// <summary>The way back shortened by the boost item's seconds, not before now.</summary>
        private static string ReturnBoost(World world, JsonObject request, JsonObject input)
        {
            var seconds = (double)Item(world, (int)input["b"])["b"]["d"];
            var now = DateTime.UtcNow;
            var arrival = now;
            EditUnit(world, request, input["i"], unit =>
            {
                var back = unit["sb"] == null ? now : DateTime.Parse((string)unit["sb"]["a"]).ToUniversalTime();
                arrival = back.AddSeconds(-seconds) < now ? now : back.AddSeconds(-seconds);
                if (unit["sb"] != null) unit["sb"]["a"] = World.Time(arrival);
                return unit;
            });
            return GameMethods.UserReply(request, new JsonObject { ["p"] = new JsonObject(), ["a"] = World.Time(arrival) });
        }

        /// <summary>The march's time left scaled by the boost item's coefficient.</summary>
        private static string MovementBoost(World world, JsonObject request, JsonObject input)
        {
            var coefficient = (double)Item(world, (int)input["b"])["b"]["p"];
            var now = DateTime.UtcNow;
            var arrival = now;
            var found = EditUnit(world, request, input["u"], unit =>
            {
                var forward = DateTime.Parse((string)unit["sf"]["a"]).ToUniversalTime();
                arrival = forward < now ? now : now + TimeSpan.FromTicks((long)((forward - now).Ticks * coefficient));
                unit["sf"]["a"] = World.Time(arrival);
                return unit;
            });
            return found == null ? World.Fault(-1, "No unit " + input["u"]) : GameMethods.UserReply(request, new JsonObject { ["a"] = World.Time(arrival) });
        }

        private static string ImproveSkill(World world, JsonObject request, JsonObject input)
        {
            var typeId = (int)input["i"];
            JsonArray levels = null;
            foreach (var type in world.Get("staticData")["sa"]["s"].AsArray())
            {
                if ((int)type["i"] == typeId) levels = type["l"].AsArray();
            }
            if (levels == null) return World.Fault(-1, "No skill type " + typeId);
            var now = DateTime.UtcNow;
            var skill = world.Edit(root =>
            {
                var data = root["user"]["g"]["sa"].AsObject();
                JsonObject stored = null;
                foreach (var s in data["s"].AsArray())
                {
                    if ((int)s["t"] == typeId) stored = s.AsObject();
                }
                if (stored == null) data["s"].AsArray().Add(stored = new JsonObject { ["t"] = typeId, ["c"] = new JsonObject { ["l"] = 0 } });
                var level = (int)stored["c"]["l"];
                if (level >= levels.Count) return null;
                data["p"] = (data["p"] == null ? 0 : (int)data["p"]) - 1;
                var reply = new JsonObject
                {
                    ["t"] = typeId,
                    ["c"] = new JsonObject { ["l"] = level, ["s"] = World.Time(now), ["f"] = World.Time(now.AddSeconds((double)levels[level]["t"])) }
                };
                stored["c"]["l"] = level + 1;
                return reply;
            });
            return skill == null ? World.Fault(-1, "Skill " + typeId + " is at its maximum level") : GameMethods.UserReply(request, new JsonObject { ["s"] = skill });
        }

        /// <summary>The points (Input {i points by skill type}) go back from the stored skills' levels to the free points.</summary>
        private static string DiscardPoints(World world, JsonObject request, JsonObject input, bool byItem)
        {
            var prices = world.Get("staticData")["sa"]["d"].AsArray();
            var attempt = world.Edit(root =>
            {
                var data = root["user"]["g"]["sa"].AsObject();
                foreach (var pair in input["i"].AsObject())
                {
                    foreach (var skill in data["s"].AsArray())
                    {
                        if (skill["t"].ToString() != pair.Key) continue;
                        skill["c"]["l"] = (int)skill["c"]["l"] - (int)pair.Value;
                        data["p"] = (data["p"] == null ? 0 : (int)data["p"]) + (int)pair.Value;
                    }
                }
                var count = data["d"] == null ? 0 : (int)data["d"];
                data["d"] = count + 1;
                return count;
            });
            if (!byItem) return GameMethods.UserReply(request, new JsonObject { ["p"] = prices[Math.Min(attempt, prices.Count - 1)].DeepClone() });
            // The first discard is free (no item); later ones use up the player's discard item.
            long removed = -1;
            if (attempt > 0)
            {
                world.Edit(root =>
                {
                    foreach (var item in root["user"]["g"]["bm"]["by"].AsArray())
                    {
                        if ((int)item["i"] == 1500) removed = (long)item["d"];
                    }
                    return removed;
                });
            }
            return GameMethods.UserReply(request, new JsonObject { ["p"] = removed });
        }

        /// <summary>
        /// The player's marches in the stored data (wd u with sf) leave as of now: arrival now plus their travel time (sf o);
        /// the stored losses (td o paid, e free) are as of now: lost now (d), to be healed until the static days limit (sx d) from now (e).
        /// </summary>
        public static void Depart(World world)
        {
            var now = DateTime.UtcNow;
            world.Edit(root =>
            {
                foreach (var unit in root["user"]["g"]["wd"]["u"].AsArray())
                {
                    var moving = unit["sf"] as JsonObject;
                    if (moving == null) continue;
                    moving["d"] = World.Time(now);
                    moving["a"] = World.Time(now + TimeSpan.Parse((string)moving["o"]));
                }
                foreach (var list in new[] { "o", "e" })
                    foreach (var loss in root["user"]["g"]["td"][list].AsArray())
                    {
                        loss["d"] = World.Time(now);
                        loss["e"] = World.Time(now.AddDays((double)root["staticData"]["sx"]["d"]));
                    }
                return root;
            });
        }

        private static string ActivateGem(World world, JsonObject request, JsonObject input)
        {
            world.Edit(root =>
            {
                var gem = TakeGem(Gems(root)["g"], (long)input["g"]);
                gem["m"] = new JsonObject { ["s"] = (int)input["s"] };
                Gems(root)["a"].AsArray().Add(gem);
                World.Revise(root, request);
                return gem;
            });
            return GameMethods.UserReply(request, null);
        }

        /// <summary>The gem leaves its slot; it goes back to storage when low-level extraction (us h) covers its level (us lg).</summary>
        private static string BreakGem(World world, JsonObject request, JsonObject input)
        {
            var unit = UnitSettings(world);
            world.Edit(root =>
            {
                var gem = TakeGem(Gems(root)["a"], (long)input["i"]);
                if (unit["h"] != null && (bool)unit["h"] && (int)gem["c"]["l"] <= (int)unit["lg"]) Gems(root)["g"].AsArray().Add(gem);
                World.Revise(root, request);
                return gem;
            });
            return GameMethods.UserReply(request, null);
        }

        private static string RemoveGem(World world, JsonObject request, JsonObject input)
        {
            world.Edit(root =>
            {
                var gem = TakeGem(Gems(root)["a"], (long)input["g"]);
                gem["m"] = new JsonObject { ["s"] = -1 };
                Gems(root)["g"].AsArray().Add(gem);
                TakeItem(root, (int)input["i"]);
                World.Revise(root, request);
                return gem;
            });
            return GameMethods.UserReply(request, null);
        }

        private static string BuyGemSlot(World world, JsonObject request, JsonObject input)
        {
            var unit = UnitSettings(world);
            world.Edit(root =>
            {
                var gems = Gems(root);
                if (gems["l"] == null) gems["l"] = unit["os"].DeepClone();
                gems["l"].AsArray().Add((int)input["i"]);
                gems["s"] = (gems["s"] == null ? (int)unit["f"] : (int)gems["s"]) + 1;
                TakeItem(root, 800);
                World.Revise(root, request);
                return gems;
            });
            return GameMethods.UserReply(request, true);
        }

        /// <summary>The two stored gems become one of their type a level up, under the next gem id (ed n).</summary>
        private static string UpgradeGem(World world, JsonObject request, JsonObject input)
        {
            var stored = world.Edit(root =>
            {
                var gems = Gems(root);
                JsonNode gem = null;
                foreach (var id in input["g"].AsArray()) gem = TakeGem(gems["g"], (long)id);
                var next = gems["n"] == null ? 1 : (long)gems["n"];
                gems["n"] = next + 1;
                gems["g"].AsArray().Add(new JsonObject { ["i"] = next, ["t"] = gem["t"].DeepClone(), ["c"] = new JsonObject { ["l"] = (int)gem["c"]["l"] + 1 }, ["m"] = new JsonObject() });
                World.Revise(root, request);
                return gems["g"].DeepClone();
            });
            return GameMethods.UserReply(request, new JsonObject { ["g"] = stored, ["p"] = new JsonObject() });
        }

        /// <summary>The stored gem data (ed).</summary>
        private static JsonObject Gems(JsonObject root)
        {
            return root["user"]["g"]["ed"].AsObject();
        }

        /// <summary>Takes the gem with the id out of the list and hands it back.</summary>
        private static JsonNode TakeGem(JsonNode list, long id)
        {
            var gem = list.AsArray().First(g => (long)g["i"] == id);
            list.AsArray().Remove(gem);
            return gem;
        }

        /// <summary>Uses up the player's first stored item of the type (bm by).</summary>
        private static void TakeItem(JsonObject root, int typeId)
        {
            var items = root["user"]["g"]["bm"]["by"].AsArray();
            var item = items.FirstOrDefault(i => (int)i["i"] == typeId);
            if (item != null) items.Remove(item);
        }

        /// <summary>The sign-in's unit settings (the signIn z entry "us:{...}").</summary>
        private static JsonNode UnitSettings(World world)
        {
            var entry = world.Get("signIn")["z"].AsArray().Select(z => (string)z).First(z => z.StartsWith("us:"));
            return JsonNode.Parse(entry.Substring(3));
        }

        /// <summary>
        /// Edits the stored player's march. A march of the stored player changes under a revision past the
        /// reply's (the request's known one and one), so the next refresh (AutoRefresh) carries it to the client.
        /// </summary>
        private static JsonObject EditUnit(World world, JsonObject request, JsonNode id, Func<JsonObject, JsonObject> edit)
        {
            return world.Edit(root =>
            {
                JsonObject unit = null;
                foreach (var stored in root["user"]["g"]["wd"]["u"].AsArray())
                {
                    if (unit != null || stored["i"].ToString() != id.ToString()) continue;
                    unit = stored.AsObject();
                    // The reply's revision, then the march's own change after it.
                    World.Revise(root, request);
                    World.Revise(root, request);
                }
                return unit == null ? null : edit(unit);
            });
        }

        /// <summary>The stored building (sd s o) or technology (hd tl) whose key (i id, t type) has the value, or null.</summary>
        private static JsonNode SceneObject(JsonObject root, bool technology, string key, long value)
        {
            var objects = technology ? root["user"]["g"]["hd"]["tl"] : root["user"]["g"]["sd"]["s"]["o"];
            return objects.AsArray().FirstOrDefault(so => (long)so[key] == value);
        }

        private static JsonNode Type(World world, int typeId)
        {
            foreach (var type in world.Get("staticData")["sot"].AsArray())
            {
                if ((int)type["i"] == typeId) return type;
            }
            return null;
        }

        private static JsonNode Item(World world, int itemId)
        {
            foreach (var item in world.Get("staticData")["bk"]["i"].AsArray())
            {
                if ((int)item["i"] == itemId) return item;
            }
            return null;
        }

        private static JsonObject Scale(JsonNode price, double factor)
        {
            var scaled = new JsonObject();
            if (price == null) return scaled;
            foreach (var pair in price.AsObject()) scaled[pair.Key] = (double)pair.Value * factor;
            return scaled;
        }
    }
}
