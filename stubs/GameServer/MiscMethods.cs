// Stands in for the game server's visits to other players and its building construction:
// - VisitUser3 (GetUserGameDataCmd.Input {v visitor, i user}) answers GetUserGameDataCmd.Output {i user id,
//   g game data} with the game data the data file's "otherUsers" holds for that user (keyed by user id), e.g.
//   user 2001, whose base the map shows beside the player; the player and unknown users are left to GameMethods.
// - "Buy" whose object carries building or technology info (BuyCmd.Input {o scene object: i id, t type, c construction
//   info {l level}, b building info or h technology info}, n instantly) is answered, wrapped as a user reply, with BuyCmd.Output {i id,
//   p price, c construction blocks, t start, f finish}: the object's own id (a new one for a new building), the
//   static data's price of the next level (its instant price when bought instantly), its construction block price and its
//   construction seconds (none when bought instantly). The stored sector (sd s o) or technology list (hd tl) holds the object
//   under construction from then and the stored resources lose the price, under the next revision. Troops
//   are left to UnitsMethods, anything else to the reply tables.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class MiscMethods
    {
        private static long _nextBuildingId = 1000;

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            if (method == "VisitUser3") return TryVisitUser(world, request, out reply);
            if (method == "Buy") return TryBuyBuilding(world, request, out reply);
            return false;
        }

        private static bool TryVisitUser(World world, JsonObject request, out string reply)
        {
            reply = null;
            var userId = request != null && request["i"] != null ? (long)request["i"] : 0;
            var users = world.Get("otherUsers") as JsonObject;
            var gameData = users == null ? null : users[userId.ToString()];
            if (gameData == null) return false;
            reply = new JsonObject { ["i"] = userId, ["g"] = gameData.DeepClone() }.ToJsonString();
            return true;
        }

        private static bool TryBuyBuilding(World world, JsonObject request, out string reply)
        {
            reply = null;
            var input = request == null ? null : request["o"] as JsonObject;
            var sceneObject = input == null ? null : input["o"] as JsonObject;
            if (sceneObject == null || (sceneObject["b"] == null && sceneObject["h"] == null) || sceneObject["r"] != null) return false;

            var typeId = sceneObject["t"] == null ? 0 : (int)sceneObject["t"];
            var construction = sceneObject["c"] as JsonObject;
            var level = (construction == null || construction["l"] == null ? 0 : (int)construction["l"]) + 1;
            var instantly = input["n"] != null && (bool)input["n"];

            var levelInfo = world.LevelInfo(typeId, level);
            if (levelInfo == null)
            {
                reply = World.Fault(-1, "No building type " + typeId + " of level " + level + " in the static data");
                return true;
            }

            var id = sceneObject["i"] == null ? 0 : (long)sceneObject["i"];
            if (id <= 0) id = _nextBuildingId++;
            var seconds = instantly || levelInfo["c"] == null ? 0 : (double)levelInfo["c"];
            var price = (instantly ? levelInfo["n"] : levelInfo["p"]) ?? new JsonObject();
            var now = DateTime.UtcNow;
            var started = new JsonObject { ["l"] = level - 1, ["s"] = World.Time(now), ["f"] = World.Time(now.AddSeconds(seconds)) };
            // Stored: the object (a new one takes the request's, with its id) under construction, and its price taken.
            world.Edit(root =>
            {
                var data = root["user"]["g"];
                var objects = (sceneObject["b"] != null ? data["sd"]["s"]["o"] : data["hd"]["tl"]).AsArray();
                var stored = objects.FirstOrDefault(o => (long)o["i"] == id);
                if (stored == null) objects.Add(stored = sceneObject.DeepClone());
                stored["i"] = id;
                stored["c"] = started.DeepClone();
                World.AddResources(data["a"]["r"], price, -1);
                World.Revise(root, request);
                return stored;
            });
            reply = GameMethods.UserReply(request, new JsonObject
            {
                ["i"] = id,
                ["p"] = price.DeepClone(),
                ["c"] = levelInfo["b"] == null ? 0 : (int)levelInfo["b"],
                ["t"] = started["s"].DeepClone(),
                ["f"] = started["f"].DeepClone()
            });
            return true;
        }
    }
}
