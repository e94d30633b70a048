// Stands in for the game server's troop training: "Buy" whose object carries troops info (BuyCmd.Input
// {o scene object: t type, c construction info, r troops info: c count}) is answered with BuyCmd.Output
// {i order id, p price, t time, f finish time}: the static data's price of the next level times the
// count, and its training time times the count. Any other "Buy" (a building, a technology) is left to
// MiscMethods. "GetOwnLocations" (the body is GetOwnLocationsFromSegmentCmd.Input {l location ids})
// asking for locations of the data file's "locations" list is answered with those (Output {l locations,
// u user notes}); a request for none of them is left to the reply tables too.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class UnitsMethods
    {
        private static long _nextOrderId = 1;

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            if (method == "GetOwnLocations") return TryGetOwnLocations(world, request, out reply);
            var input = request == null ? null : request["o"] as JsonObject;
            var sceneObject = input == null ? null : input["o"] as JsonObject;
            var troops = sceneObject == null ? null : sceneObject["r"] as JsonObject;
            if (method != "Buy" || troops == null) return false;

            var typeId = sceneObject["t"] == null ? 0 : (int)sceneObject["t"];
            var construction = sceneObject["c"] as JsonObject;
            var level = (construction == null || construction["l"] == null ? 0 : (int)construction["l"]) + 1;
            var count = troops["c"] == null ? 0L : (long)troops["c"];

            var levelInfo = world.LevelInfo(typeId, level);
            if (levelInfo == null)
            {
                reply = World.Fault(-1, "No troop type " + typeId + " of level " + level + " in the static data");
                return true;
            }

            var price = new JsonObject();
            var unitPrice = levelInfo["p"] as JsonObject;
            if (unitPrice != null)
            {
                foreach (var pair in unitPrice)
                {
                    price[pair.Key] = (double)pair.Value * count;
                }
            }
            var seconds = levelInfo["c"] == null ? 0 : (double)levelInfo["c"];
            var now = DateTime.UtcNow;
            reply = GameMethods.UserReply(request, new JsonObject
            {
                ["i"] = _nextOrderId++,
                ["p"] = price,
                ["t"] = World.Time(now),
                ["f"] = World.Time(now.AddSeconds(seconds * count))
            });
            return true;
        }

        private static bool TryGetOwnLocations(World world, JsonObject request, out string reply)
        {
            reply = null;
            var ids = request == null ? null : request["l"] as JsonArray;
            var pool = world.Get("locations") as JsonArray;
            if (ids == null || pool == null) return false;
            var found = new JsonArray();
            foreach (var location in pool)
            {
                foreach (var id in ids)
                {
                    if (id != null && location["i"] != null && (long)id == (long)location["i"]) found.Add(location.DeepClone());
                }
            }
            if (found.Count == 0) return false;
            reply = new JsonObject { ["l"] = found, ["u"] = new JsonArray() }.ToJsonString();
            return true;
        }
    }
}
