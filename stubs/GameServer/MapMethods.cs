// Stands in for the game server's world map, from the stored data: the players (the player and the data
// file's "otherUsers", a free sector among them) and the "locations" (mines and towers), each at its map position.
// - GetMap and GetTowersMap (MapCmd.Input {b blocks}) answer a MapOutput {n user notes, l location notes,
//   a alliance notes} with the objects in the requested blocks (20 map units a side for the map, 2000 for the
//   towers map, as the client's MapManager counts them; the towers map has towers only); GetRadarLocations
//   answers the mines, wrapped as a user reply (ResponseDto).
// - Teleport (TeleportCmd.Input {t target user: a free sector, p its known position, r random}) moves the
//   player's sector to the free sector (which is then taken) or, random, to a free spot near it, and answers
//   TeleportCmd.Output {i the teleport item used, n new position} as a user reply.
// - CollectMineResources (CollectMineResourcesCmd.Input {i location}) collects a held mine: the resources
//   mined since the last collection (or the occupation), up to the mine's collection limit; they go to
//   the player's resources and the mine keeps the collection time. The reply is the amount.
// - ContributeResources (ContributeResourcesCmd.Input {t tower, r resources}) adds the resources to the tower;
//   when they reach the level's upgrade price the tower goes up a level, its unit slots then those of the new level
//   (static td ts); the tower's history keeps the contribution. The reply is the resources taken.
// - SendAntigen (SendAntigenCmd.Input {s source tower, d target tower, a antigen}) moves the antigen: the amount leaves
//   the source and the target gets it less the transfer penalty (static td: w by distance step s, all of it beyond the
//   steps, z per level the target stands above the source; no farther than d), as the client's send form counts it.
//   The reply is SendAntigenCmd.Output {t the transfer: u sender, d now, a amount, s source, t target}, kept in both
//   towers' history.
// - BuyTowerUnitSlot (BuyTowerUnitSlotCmd.BuyTowerSlotDto {i tower, s slot}) buys the tower's unbought paid slot of its
//   level (static td ts, p price) for that price, taken from the player's resources; the reply is {p the price}.
// - ReturnUnitFromTowerSlot (ReturnUnitFromTowerSlotCmd.Input {i tower, s slot, t troops, r all}): the troops standing
//   in the slot (all, or those named) leave the tower, the slot is free once none are left; the player's own go home
//   as the player's stored march, moving back from now in the stand-in's march time (ten minutes), which the next
//   refresh carries. The reply is null.
// - ReturnTowerAttackingUnits (ReturnTowerAttackingUnitsCmd.Input {t tower}): each unit in the tower's slots sends its
//   attacking-kind troops (static ti k 0) home as ReturnUnitFromTowerSlot does. The reply is null.
// - MutateTroops (MutateTroopsCmd.Input {l tower, t troops}): the player's troops standing in the tower take their
//   mutant form (type + 63: the base families 1-16 to 64-79, as the client's TroopsTypeId orders them); a type whose
//   static level 1 antigen (ti lc a) is negative converts, once the tower has its group's level (infantry 2, armoured 3,
//   artillery 4, air 5), each troop for that antigen, taken from the tower's. The reply is MutateTroopsCmd.Output {a
//   antigen used, t the unit's troops now, m the mutation: u player, d now, a antigen}, stored in the tower's unit, the
//   player's march and the tower's history.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class MapMethods
    {
        private const int BlockSize = 20;
        private const int TowerBlockSize = 2000;
        private const int FreeMapState = 3;
        private const int TeleportItem = 1700;
        private const int RandomTeleportItem = 1701;

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            // The map methods' input is the request itself (GameRequest), not a wrapped user request.
            var blocks = request == null ? null : request["b"] as JsonArray;
            var input = request == null ? null : request["o"] as JsonObject;
            switch (method)
            {
                case "GetMap":
                    reply = world.Edit(root => Output(root, blocks, BlockSize, true, true, true)).ToJsonString();
                    return true;
                case "GetTowersMap":
                    reply = world.Edit(root => Output(root, blocks, TowerBlockSize, false, false, true)).ToJsonString();
                    return true;
                case "GetRadarLocations":
                    reply = GameMethods.UserReply(request, world.Edit(root => Output(root, null, BlockSize, false, true, false)));
                    return true;
                case "Teleport":
                    reply = world.Edit(root => Teleport(root, request, input));
                    return true;
                case "CollectMineResources":
                    reply = world.Edit(root => Collect(root, request));
                    return true;
                case "ContributeResources":
                    reply = world.Edit(root => Contribute(root, request, input));
                    return true;
                case "SendAntigen":
                    reply = world.Edit(root => SendAntigen(root, request));
                    return true;
                case "BuyTowerUnitSlot":
                    reply = world.Edit(root => BuySlot(root, request, input));
                    return true;
                case "ReturnUnitFromTowerSlot":
                    reply = world.Edit(root => ReturnFromSlot(root, request));
                    return true;
                case "ReturnTowerAttackingUnits":
                    reply = world.Edit(root => ReturnAttacking(root, request));
                    return true;
                case "MutateTroops":
                    reply = world.Edit(root => Mutate(root, request));
                    return true;
            }
            reply = null;
            return false;
        }

        private static JsonObject Output(JsonObject root, JsonArray blocks, int blockSize, bool users, bool mines, bool towers)
        {
            var userNotes = new JsonArray();
            var locationNotes = new JsonArray();
            if (users)
            {
                foreach (var note in NotesMethods.UserNotes(root).Where(n => n["m"] != null && InBlocks(blocks, blockSize, n["m"]))) userNotes.Add(note);
            }
            foreach (var location in NotesMethods.Stored(root, "locations"))
            {
                var data = location["g"];
                if (data["m"] == null || !InBlocks(blocks, blockSize, data["m"])) continue;
                if ((mines && data["md"] != null) || (towers && data["td"] != null)) locationNotes.Add(NotesMethods.Note(location));
            }
            return new JsonObject { ["n"] = userNotes, ["l"] = locationNotes, ["a"] = new JsonArray() };
        }

        private static string Teleport(JsonObject root, JsonObject request, JsonObject input)
        {
            var random = input != null && input["r"] != null && (bool)input["r"];
            var target = input == null || input["t"] == null ? 0 : (long)input["t"];
            var others = root["otherUsers"] as JsonObject;
            var gameData = root["user"]["g"].AsObject();
            JsonNode newPos;
            if (random)
            {
                // A free spot: beside the first free sector the map holds, else beside the player.
                var free = others == null ? null : others.Select(o => o.Value).FirstOrDefault(o => o["ms"] != null && (int)o["ms"] == FreeMapState);
                var near = free == null ? gameData["map"] : free["map"];
                newPos = Pos((int)near["x"] + 1, (int)near["y"] + 1);
            }
            else
            {
                var free = others == null ? null : others[target.ToString()];
                if (free == null || free["ms"] == null || (int)free["ms"] != FreeMapState) return World.Fault(-1, "Sector " + target + " is not free");
                newPos = free["map"].DeepClone();
                others.Remove(target.ToString());
            }
            // The item used: the player's own of that type (black market data bm.by, as BlackMarket.BuyItem stores it), else one of that type.
            var type = random ? RandomTeleportItem : TeleportItem;
            var items = gameData["bm"] == null ? null : gameData["bm"]["by"] as JsonArray;
            var owned = items == null ? null : items.FirstOrDefault(i => i != null && i["i"] != null && (int)i["i"] == type);
            JsonNode item = new JsonObject { ["d"] = 0, ["i"] = type, ["p"] = true };
            if (owned != null)
            {
                item = owned.DeepClone();
                items.Remove(owned);
            }
            gameData["map"] = newPos.DeepClone();
            var mapData = gameData["ud"] as JsonObject;
            if (mapData == null) gameData["ud"] = mapData = new JsonObject();
            mapData[random ? "r" : "l"] = World.Now();
            return GameMethods.UserReply(request, new JsonObject { ["i"] = item, ["n"] = newPos });
        }

        private static string Collect(JsonObject root, JsonObject request)
        {
            var id = request == null || request["i"] == null ? 0 : (long)request["i"];
            var location = NotesMethods.Stored(root, "locations").FirstOrDefault(l => l != null && (long)l["i"] == id);
            var playerId = (long)root["player"]["id"];
            if (location == null || location["g"]["md"] == null) return World.Fault(-1, "No mine " + id);
            var data = location["g"];
            if (data["o"] == null || (long)data["o"] != playerId) return World.Fault(-1, "The mine " + id + " is not held by the player");
            var mine = data["md"].AsObject();
            var now = DateTime.UtcNow;
            var since = mine["s"] != null ? DateTime.Parse((string)mine["s"]).ToUniversalTime() : DateTime.Parse((string)data["d"]).ToUniversalTime();
            var delay = mine["d"] == null ? 0 : World.Number(mine["d"]);
            if ((now - since).TotalHours < delay) return World.Fault(-1, "Nothing to collect yet");
            // Mined evenly over the mine's life: total / (days to live * 24) an hour, up to the collection limit.
            var perHour = World.Number(mine["r"]) / (World.Number(mine["l"]) * 24);
            var amount = (int)Math.Min((now - since).TotalHours * perHour, World.Number(mine["b"]));
            mine["s"] = World.Time(now);
            var resource = mine["h"] == null ? null : ResourceKey((int)mine["h"]);
            if (resource != null)
            {
                var resources = root["user"]["g"]["a"]["r"].AsObject();
                resources[resource] = World.Num((resources[resource] == null ? 0 : World.Number(resources[resource])) + amount);
            }
            return amount.ToString();
        }

        private static string Contribute(JsonObject root, JsonObject request, JsonObject input)
        {
            var id = input == null || input["t"] == null ? 0 : (long)input["t"];
            var given = input == null ? null : input["r"] as JsonObject;
            var location = NotesMethods.Stored(root, "locations").FirstOrDefault(l => l != null && (long)l["i"] == id);
            if (location == null || location["g"]["td"] == null || given == null) return World.Fault(-1, "No tower " + id);
            var tower = location["g"]["td"].AsObject();
            var level = tower["l"] == null ? 1 : (int)tower["l"];
            var prices = root["staticData"]["td"]["u"] as JsonArray;
            var held = tower["r"] as JsonObject ?? new JsonObject();
            foreach (var resource in given) held[resource.Key] = World.Num((held[resource.Key] == null ? 0 : World.Number(held[resource.Key])) + World.Number(resource.Value));
            var price = prices != null && level - 1 < prices.Count ? prices[level - 1] as JsonObject : null;
            // Gold pays the level at once; otherwise the tower goes up when the uranium, titanite and money it holds reach the price.
            var paid = price != null && (given["g"] != null && World.Number(given["g"]) > 0
                ? true
                : new[] { "u", "t", "m" }.All(k => price[k] == null || (held[k] != null && World.Number(held[k]) >= World.Number(price[k]))));
            if (paid)
            {
                tower["l"] = World.Num(level + 1);
                held = new JsonObject();
                // The new level's unit slots (static td ts), each slot the tower had keeping its state.
                var slots = tower["s"].AsArray();
                tower["s"] = new JsonArray(root["staticData"]["td"]["ts"][level].AsArray().Select(info => slots.FirstOrDefault(slot => (int)slot["i"] == (int)info["i"])?.DeepClone()
                    ?? new JsonObject { ["i"] = info["i"].DeepClone(), ["b"] = info["p"] == null }).ToArray());
            }
            tower["r"] = held;
            tower["h"].AsArray().Insert(0, new JsonObject { ["u"] = root["player"]["id"].DeepClone(), ["d"] = World.Now(), ["r"] = given.DeepClone() });
            location["g"]["r"] = World.Num((location["g"]["r"] == null ? 0 : World.Number(location["g"]["r"])) + 1);
            var resources = root["user"]["g"]["a"]["r"].AsObject();
            foreach (var resource in given) resources[resource.Key] = World.Num((resources[resource.Key] == null ? 0 : World.Number(resources[resource.Key])) - World.Number(resource.Value));
            World.Revise(root, request);
            return GameMethods.UserReply(request, given.DeepClone());
        }

        private static string SendAntigen(JsonObject root, JsonObject request)
        {
            JsonNode source = Tower(root, request["s"]), target = Tower(root, request["d"]), data = root["staticData"]["td"];
            var amount = request["a"] == null ? 0 : World.Number(request["a"]);
            if (source == null || target == null) return World.Fault(-1, "No towers " + request["s"] + ", " + request["d"]);
            if (amount <= 0 || amount > World.Number(source["td"]["a"])) return World.Fault(-1, "The tower holds less antigen than " + amount);
            var distance = Math.Sqrt(Math.Pow((int)target["m"]["x"] - (int)source["m"]["x"], 2) + Math.Pow((int)target["m"]["y"] - (int)source["m"]["y"], 2));
            if (distance > World.Number(data["d"])) return World.Fault(2107, "The tower is too far to send antigen");
            var step = (int)(distance / World.Number(data["s"]));
            var rate = step >= data["w"].AsArray().Count ? 1 : World.Number(data["w"][step]) + Math.Max(0, (int)target["td"]["l"] - (int)source["td"]["l"]) * World.Number(data["z"]);
            source["td"]["a"] = World.Num(World.Number(source["td"]["a"]) - amount);
            target["td"]["a"] = World.Num(World.Number(target["td"]["a"]) + amount - amount * Math.Min(rate, 1));
            var transfer = new JsonObject { ["u"] = root["player"]["id"].DeepClone(), ["d"] = World.Now(), ["a"] = World.Num(amount), ["s"] = request["s"].DeepClone(), ["t"] = request["d"].DeepClone() };
            foreach (var tower in new[] { source, target })
            {
                tower["td"]["t"].AsArray().Add(transfer.DeepClone());
                Raise(tower);
            }
            return new JsonObject { ["t"] = transfer }.ToJsonString();
        }

        private static string BuySlot(JsonObject root, JsonObject request, JsonObject input)
        {
            var tower = Tower(root, input["i"]);
            var slotId = (int)input["s"];
            var slot = tower?["td"]["s"].AsArray().FirstOrDefault(s => (int)s["i"] == slotId);
            var info = tower == null ? null : root["staticData"]["td"]["ts"][(int)tower["td"]["l"] - 1].AsArray().FirstOrDefault(s => (int)s["i"] == slotId);
            if (slot == null || info?["p"] == null || (bool)slot["b"]) return World.Fault(-1, "No slot " + slotId + " to buy in tower " + input["i"]);
            slot["b"] = true;
            World.AddResources(root["user"]["g"]["a"]["r"], info["p"], -1);
            Raise(tower);
            World.Revise(root, request);
            return GameMethods.UserReply(request, new JsonObject { ["p"] = info["p"].DeepClone() });
        }

        private static string ReturnFromSlot(JsonObject root, JsonObject request)
        {
            var tower = Tower(root, request["i"]);
            var slotId = (int)request["s"];
            var units = tower?["wd"]["u"].AsArray();
            var unit = units?.FirstOrDefault(u => u["pt"]?["si"] != null && (int)u["pt"]["si"] == slotId);
            if (unit == null) return World.Fault(-1, "No troops in slot " + slotId + " of tower " + request["i"]);
            var all = (request["r"] != null && (bool)request["r"]) || request["t"]?["t"] == null;
            var returned = (all ? unit["pt"]["t"]["t"] : request["t"]["t"]["t"]).DeepClone().AsObject();
            var left = unit["pt"]["t"]["t"].AsObject();
            foreach (var pair in returned)
            {
                var count = (long)left[pair.Key] - (long)pair.Value;
                if (count > 0) left[pair.Key] = count; else left.Remove(pair.Key);
            }
            if (left.Count == 0)
            {
                units.Remove(unit);
                var slot = tower["td"]["s"].AsArray().First(s => (int)s["i"] == slotId).AsObject();
                slot.Remove("uid");
                slot.Remove("aid");
            }
            Raise(tower);
            // The player's own troops: the stored march (the rest of it staying, when some stay) goes home.
            var marches = root["user"]["g"]["wd"]["u"].AsArray();
            var march = marches.FirstOrDefault(u => (long)u["i"] == (long)unit["i"]);
            if (march == null) return "null";
            var back = left.Count == 0 ? march.AsObject() : new JsonObject { ["i"] = marches.Max(u => (long)u["i"]) + 1, ["o"] = march["o"].DeepClone(), ["t"] = march["t"].DeepClone(), ["u"] = march["u"].DeepClone(), ["pt"] = march["pt"].DeepClone() };
            if (left.Count > 0)
            {
                march["pt"]["t"]["t"] = left.DeepClone();
                marches.Add(back);
            }
            var now = DateTime.UtcNow;
            var travel = TimeSpan.FromMinutes(10);
            back.Remove("ss");
            back["pt"]["t"]["t"] = returned;
            back["pt"].AsObject().Remove("si");
            back["sb"] = new JsonObject { ["d"] = World.Time(now), ["a"] = World.Time(now + travel), ["o"] = travel.ToString() };
            // The request's r is its return-all flag, not a known revision.
            World.Revise(root, null);
            return "null";
        }

        private static string ReturnAttacking(JsonObject root, JsonObject request)
        {
            var tower = Tower(root, request["t"]);
            if (tower == null) return World.Fault(-1, "No tower " + request["t"]);
            var attacking = root["staticData"]["sot"].AsArray().Where(t => t["ti"] != null && ((int?)t["ti"]["k"] ?? 0) == 0).Select(t => t["i"].ToString()).ToList();
            foreach (var unit in tower["wd"]["u"].AsArray().Where(u => u["pt"]?["si"] != null).ToList())
            {
                var troops = new JsonObject();
                foreach (var pair in unit["pt"]["t"]["t"].AsObject().Where(p => attacking.Contains(p.Key))) troops[pair.Key] = pair.Value.DeepClone();
                if (troops.Count > 0) ReturnFromSlot(root, new JsonObject { ["i"] = request["t"].DeepClone(), ["s"] = unit["pt"]["si"].DeepClone(), ["t"] = new JsonObject { ["t"] = new JsonObject { ["t"] = troops } } });
            }
            return "null";
        }

        private static string Mutate(JsonObject root, JsonObject request)
        {
            var tower = Tower(root, request["l"]);
            var playerId = (long)root["player"]["id"];
            var unit = tower?["wd"]["u"].AsArray().FirstOrDefault(u => (long)u["o"] == playerId && u["pt"] != null);
            if (unit == null) return World.Fault(-1, "No troops of the player in tower " + request["l"]);
            var troops = unit["pt"]["t"]["t"].DeepClone().AsObject();
            var used = 0.0;
            foreach (var pair in request["t"]["t"].AsObject())
            {
                var type = int.Parse(pair.Key);
                var info = root["staticData"]["sot"].AsArray().FirstOrDefault(t => (int)t["i"] == type)?["ti"];
                var count = (long)pair.Value;
                var held = troops[pair.Key] == null ? 0 : (long)troops[pair.Key];
                if (info == null || type > 16 || World.Number(info["lc"][0]["a"]) >= 0 || count > held || (int)tower["td"]["l"] < new[] { 2, 2, 4, 4, 3, 3, 5, 5 }[(int)info["g"]])
                    return World.Fault(-1, count + " troops of type " + type + " cannot be converted in tower " + request["l"]);
                used += Math.Floor(-World.Number(info["lc"][0]["a"]) * count);
                if (count == held) troops.Remove(pair.Key); else troops[pair.Key] = held - count;
                var mutant = (type + 63).ToString();
                troops[mutant] = (troops[mutant] == null ? 0 : (long)troops[mutant]) + count;
            }
            if (used > World.Number(tower["td"]["a"])) return World.Fault(2106, "Not enough antigen for the mutation");
            tower["td"]["a"] = World.Num(World.Number(tower["td"]["a"]) - used);
            var mutation = new JsonObject { ["u"] = playerId, ["d"] = World.Now(), ["a"] = World.Num(used) };
            tower["td"]["m"].AsArray().Add(mutation.DeepClone());
            Raise(tower);
            unit["pt"]["t"]["t"] = troops.DeepClone();
            var march = root["user"]["g"]["wd"]["u"].AsArray().FirstOrDefault(u => (long)u["i"] == (long)unit["i"]);
            if (march != null) march["pt"]["t"]["t"] = troops.DeepClone();
            return new JsonObject { ["a"] = World.Num(used), ["t"] = new JsonObject { ["t"] = troops }, ["m"] = mutation }.ToJsonString();
        }

        /// <summary>The stored tower's game data (a location with td), or null.</summary>
        private static JsonNode Tower(JsonObject root, JsonNode id)
        {
            var location = id == null ? null : NotesMethods.Stored(root, "locations").FirstOrDefault(l => l != null && (long)l["i"] == (long)id && l["g"]["td"] != null);
            return location == null ? null : location["g"];
        }

        /// <summary>The location's next revision (g r), as a change of it needs.</summary>
        private static void Raise(JsonNode data)
        {
            data["r"] = World.Num((data["r"] == null ? 0 : World.Number(data["r"])) + 1);
        }

        /// <summary>The user data's resource key of a ResourceTypeId (0 money, 1 uranium, 2 titanite, 3 gold).</summary>
        private static string ResourceKey(int type)
        {
            switch (type)
            {
                case 0: return "m";
                case 1: return "u";
                case 2: return "t";
                case 3: return "g";
            }
            return null;
        }

        private static JsonObject Pos(int x, int y)
        {
            return new JsonObject { ["x"] = x, ["y"] = y };
        }

        /// <summary>True when no blocks are named or the position's block is one of them.</summary>
        private static bool InBlocks(JsonArray blocks, int blockSize, JsonNode pos)
        {
            if (blocks == null) return true;
            int bx = Block((int)pos["x"], blockSize), by = Block((int)pos["y"], blockSize);
            foreach (var block in blocks)
            {
                if (block != null && (int)block["x"] == bx && (int)block["y"] == by) return true;
            }
            return false;
        }

        private static int Block(int i, int blockSize)
        {
            return i < 0 ? (i - blockSize + 1) / blockSize : i / blockSize;
        }
    }
}
