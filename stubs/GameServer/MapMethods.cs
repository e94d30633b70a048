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
            return GameMethods.UserReply(request, given.DeepClone());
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
