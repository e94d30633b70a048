// Stands in for the game server's world map: a few plain objects around the player's map position
// (the user data's "map"): another player's active base, a uranium mine and an unoccupied tower.
// GetMap and GetTowersMap (MapCmd.Input {b blocks}) answer a MapOutput {n user notes, l location
// notes, a alliance notes} with the objects in the requested blocks (20 map units a side for the
// map, 2000 for the towers map, as the client's MapManager counts them; the towers map has towers
// only); GetRadarLocations answers the mines, wrapped as a user reply (ResponseDto).
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class MapMethods
    {
        private const int BlockSize = 20;
        private const int TowerBlockSize = 2000;

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            // The map methods' input is the request itself (GameRequest), not a wrapped user request.
            var blocks = request == null ? null : request["b"] as JsonArray;
            switch (method)
            {
                case "GetMap":
                    reply = Output(world, blocks, BlockSize, true, true, true).ToJsonString();
                    return true;
                case "GetTowersMap":
                    reply = Output(world, blocks, TowerBlockSize, false, false, true).ToJsonString();
                    return true;
                case "GetRadarLocations":
                    reply = new JsonObject
                    {
                        ["e"] = 30000,
                        ["f"] = 60000,
                        ["v"] = request != null && request["r"] != null ? (long)request["r"] : 0,
                        ["t"] = World.Now(),
                        ["o"] = Output(world, null, BlockSize, false, true, false)
                    }.ToJsonString();
                    return true;
            }
            reply = null;
            return false;
        }

        private static JsonObject Output(World world, JsonArray blocks, int blockSize, bool users, bool mines, bool towers)
        {
            var map = world.Get("user")["g"]["map"];
            int x = map == null ? 0 : (int)map["x"], y = map == null ? 0 : (int)map["y"];
            var userNotes = new JsonArray();
            var locationNotes = new JsonArray();
            if (users && InBlocks(blocks, blockSize, x + 2, y))
            {
                // UserNote {i, g segment, v revision, s social id, r registered, l level, a sector name, u avatar, m map position, ms map state (Active)}.
                userNotes.Add(new JsonObject
                {
                    ["i"] = 2001, ["g"] = 0, ["v"] = 1, ["s"] = "um2001", ["r"] = "2026-01-01T00:00:00Z", ["l"] = 5,
                    ["a"] = "Outpost", ["u"] = "avatar_1", ["m"] = Pos(x + 2, y), ["ms"] = 0
                });
            }
            if (mines && InBlocks(blocks, blockSize, x - 2, y + 2))
            {
                // LocationNote {i, g, h, v, m, a name, n mine info {t type, e resource, r total, f found, l days to live, b limit, d delay hours}}.
                locationNotes.Add(new JsonObject
                {
                    ["i"] = 3001, ["g"] = 0, ["h"] = 0, ["v"] = 1, ["m"] = Pos(x - 2, y + 2), ["a"] = "Uranium Mine", ["f"] = false,
                    ["n"] = new JsonObject { ["t"] = 1, ["e"] = 1, ["r"] = 10000, ["f"] = World.Now(), ["l"] = 7, ["b"] = 1000, ["d"] = 1 }
                });
            }
            if (towers && InBlocks(blocks, blockSize, x + 4, y - 4))
            {
                // LocationNote with tower info {l level}; no occupant.
                locationNotes.Add(new JsonObject
                {
                    ["i"] = 3002, ["g"] = 0, ["h"] = 0, ["v"] = 1, ["m"] = Pos(x + 4, y - 4), ["a"] = "Tower", ["f"] = false,
                    ["t"] = new JsonObject { ["l"] = 1 }
                });
            }
            return new JsonObject { ["n"] = userNotes, ["l"] = locationNotes, ["a"] = new JsonArray() };
        }

        private static JsonObject Pos(int x, int y)
        {
            return new JsonObject { ["x"] = x, ["y"] = y };
        }

        /// <summary>True when no blocks are named or the position's block is one of them.</summary>
        private static bool InBlocks(JsonArray blocks, int blockSize, int x, int y)
        {
            if (blocks == null) return true;
            int bx = Block(x, blockSize), by = Block(y, blockSize);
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
