// Stands in for the game server's visits to other players and its building construction:
// - VisitUser3 (GetUserGameDataCmd.Input {v visitor, i user}) answers GetUserGameDataCmd.Output {i user id,
//   g game data} with the game data the data file's "otherUsers" holds for that user (keyed by user id), e.g.
//   user 2001, whose base the map shows beside the player; the player and unknown users are left to GameMethods.
// - "Buy" whose object carries building or technology info (BuyCmd.Input {o scene object: i id, t type, c construction
//   info {l level}, b building info or h technology info}, n instantly) is answered, wrapped as a user reply, with BuyCmd.Output {i id,
//   p price, c construction blocks, t start, f finish}: the object's own id (a new one for a new building), the
//   static data's price of the next level and its construction seconds (none when bought instantly). Troops
//   are left to UnitsMethods, anything else to the reply tables.
using System;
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
            var seconds = instantly || levelInfo["c"] == null ? 0 : (double)levelInfo["c"];
            var now = DateTime.UtcNow;
            reply = GameMethods.UserReply(request, new JsonObject
            {
                ["i"] = id > 0 ? id : _nextBuildingId++,
                ["p"] = levelInfo["p"] == null ? new JsonObject() : levelInfo["p"].DeepClone(),
                ["c"] = 0,
                ["t"] = World.Time(now),
                ["f"] = World.Time(now.AddSeconds(seconds))
            });
            return true;
        }
    }
}
