// Stands in for the game server's sector, troop and hero methods, each reply shaped like the client
// command's Output and built from the request, the static data and the stored player (changes kept
// in memory for the run, World.Edit):
// - BuyBoost (Input {p price, b item}): Output {r price}, the price asked (none for an item).
// - BuyConstructionWorker: Output {r price}, the static extra-worker price (sc p) for the stored worker count.
// - RepairBuilding (Input {i building}): Output {s start, f finish}, now and now plus the level's repair seconds.
// - BlackMarket.Buy (Input {i type, n count or part}): Output {p price}, a drawing's price per part or the
//   black market's troop price times the count.
// - StartConversionJob (Input {i type, f factor}): Output {j job, p price}, the job type's price (times the
//   factor for the instant one) and, for a timed one, the job with its times from now.
// - CheckUserNameNotTaken (the name): Output {i invalid, t taken, a alternatives}: taken when a sector has it.
// - SetSectorNameForItem (Input {n name, b buy the item}) and SetAvatar (Input {a avatar}): stored; the rename takes
//   the rename item's price when bought with it, bumps the revision and hands the refreshed user back (ResponseDto g,
//   standing at its stored normalization time, the sign-in), so the new name replaces the placeholder.
// - SetRaceAndGender (Input: the hero type): stored, and one change-of-hero item (902) is used up.
// - CancelBuy (Input {t type, i object}): Output {c compensation, b blocks}, four fifths of the cancelled level's price.
// - BuyResurrection / BuyFreeResurrection (Input {t troops}): the troops taken from the stored losses (paid
//   td o, free td e, the latest first); Output {p price (signIn rp per troop for paid ones), t troops, i losses}.
// - SendUnit (UnitSendCmd.Input {o owner, t target, u target type, ti troops, di trading}): the Unit with a new
//   id, moving forward from now (the bunker time for a bunker order), the bunker unit moving back home for a
//   return from the player's bunker, or pending departure back for any other return.
// - CancelUnit, UnitReturnInstantly, UnitReturnBoost, UnitManager.ApplyMovementBoost: from the sent unit's or the
//   stored march's times (the stored player's marches leave at sign-in, Depart).
// - ImproveSkill (Input {i type}): Output {s skill} with its level and times from now; DiscardPoints (Input {i points
//   by skill type}; Output {p price by attempt}) and DiscardPointsByItem (Output {p removed item, -1 for the free one}).
// Replies without a value leave "o" out.
using System;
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
                case "BuyBoost": reply = GameMethods.UserReply(request, new JsonObject { ["r"] = input["p"] == null ? new JsonObject() : input["p"].DeepClone() }); return true;
                case "RepairBuilding": reply = RepairBuilding(world, request, (JsonObject)input); return true;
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
                return prices[count - 1].DeepClone();
            });
            if (price == null) return World.Fault(-1, "No more construction workers to buy");
            return GameMethods.UserReply(request, new JsonObject { ["r"] = price });
        }

        private static string RepairBuilding(World world, JsonObject request, JsonObject input)
        {
            var id = (long)input["i"];
            var building = world.Edit(root =>
            {
                foreach (var so in root["user"]["g"]["sd"]["s"]["o"].AsArray())
                {
                    if ((long)so["i"] != id) continue;
                    so["b"]["b"] = false;
                    return so.DeepClone();
                }
                return null;
            });
            var levels = building == null ? null : Type(world, (int)building["t"])?["bi"]?["lc"] as JsonArray;
            if (levels == null) return World.Fault(-1, "No building " + id + " to repair");
            var level = (int)building["c"]["l"];
            var seconds = levels[level - 1]["t"] == null ? 0 : (double)levels[level - 1]["t"];
            var now = DateTime.UtcNow;
            return GameMethods.UserReply(request, new JsonObject { ["s"] = World.Time(now), ["f"] = World.Time(now.AddSeconds(seconds)) });
        }

        private static string BuyOffer(World world, JsonObject request, JsonObject input)
        {
            var typeId = (int)input["i"];
            var count = (int)input["n"];
            var type = Type(world, typeId);
            if (type != null && type["di"] != null) return GameMethods.UserReply(request, new JsonObject { ["p"] = type["di"]["c"].DeepClone() });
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
        /// cancelled, the one after the object's stored level (0 for an object the stored sector does not hold yet).
        /// </summary>
        private static string CancelBuy(World world, JsonObject request, JsonObject input)
        {
            var id = (long)input["i"];
            var level = 0;
            foreach (var so in world.Get("user")["g"]["sd"]["s"]["o"].AsArray())
            {
                if ((long)so["i"] == id) level = (int)so["c"]["l"];
            }
            var levelInfo = world.LevelInfo((int)input["t"], level + 1);
            if (levelInfo == null) return World.Fault(-1, "No type " + input["t"] + " of level " + (level + 1) + " in the static data");
            return GameMethods.UserReply(request, new JsonObject { ["c"] = Scale(levelInfo["p"], 0.8), ["b"] = 0 });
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
                var units = root["sentUnits"] as JsonObject;
                if (units == null) root["sentUnits"] = units = new JsonObject();
                units[unit["i"].ToString()] = unit.DeepClone();
                return units;
            });
            return GameMethods.UserReply(request, unit);
        }

        /// <summary>A cancelled march turns back now and takes as long back as it went.</summary>
        private static string CancelUnit(World world, JsonObject request, JsonObject input)
        {
            var found = EditUnit(world, input["i"], unit =>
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
            EditUnit(world, input["i"], unit =>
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
            EditUnit(world, input["i"], unit =>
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
            var found = EditUnit(world, input["u"], unit =>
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

        private static JsonObject EditUnit(World world, JsonNode id, Func<JsonObject, JsonObject> edit)
        {
            return world.Edit(root =>
            {
                var unit = (root["sentUnits"] as JsonObject)?[id.ToString()] as JsonObject;
                foreach (var stored in root["user"]["g"]["wd"]["u"].AsArray())
                {
                    if (unit == null && stored["i"].ToString() == id.ToString()) unit = stored.AsObject();
                }
                return unit == null ? null : edit(unit);
            });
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
