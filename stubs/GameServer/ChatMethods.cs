// Stands in for the game server's chat and its periodic refresh:
// - "AutoRefresh" (AutoRefreshRequestDto: the RequestDto fields, r known revision and j full refresh asked
//   among them, and chat {s session, i known message id, r room ids}) is answered with AutoRefreshResponseDto:
//   e/f timeouts, t now, v the stored user's revision, g the stored user's game data (standing as of now) when
//   the request's revision is older or j is set, and chat {s this run's chat session, i the named rooms' last message id,
//   r [{r room, m messages}]}: the messages of the named rooms (the data file's "chatRooms") after the known id,
//   all of them when the request's session is not this run's.
// - "ChatSendMessage" (ChatSendMessageCmd.Input {r room, m text}) adds the player's message to the room, with
//   the next id and the time now, and answers ChatSendMessageCmd.Output {s true}.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class ChatMethods
    {
        private static readonly long Session = DateTime.UtcNow.Ticks;

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            if (method == "AutoRefresh") reply = AutoRefresh(world, request).ToJsonString();
            if (method == "ChatSendMessage") reply = SendMessage(world, request).ToJsonString();
            return reply != null;
        }

        private static JsonObject AutoRefresh(World world, JsonObject request)
        {
            var gameData = world.Get("user")["g"].DeepClone().AsObject();
            var revision = gameData["r"] == null ? 0 : (long)gameData["r"];
            var knownRevision = request != null && request["r"] != null ? (long)request["r"] : 0;
            var fullRefresh = request != null && request["j"] != null && (bool)request["j"];

            var reply = new JsonObject
            {
                ["e"] = GameMethods.RefreshTimeoutMs,
                ["f"] = GameMethods.RefreshUserNoteTimeoutMs,
                ["v"] = revision,
                ["t"] = World.Now(),
                ["chat"] = Chat(world, request == null ? null : request["chat"] as JsonObject)
            };
            if (fullRefresh || knownRevision < revision)
            {
                gameData["t"] = World.Now();
                reply["g"] = gameData;
            }
            return reply;
        }

        /// <summary>ChatRefreshResponse {s session, i last message id, r room updates} for a ChatRefreshRequest.</summary>
        private static JsonObject Chat(World world, JsonObject chat)
        {
            var knownId = chat != null && chat["i"] != null && chat["s"] != null && (long)chat["s"] == Session ? (long)chat["i"] : 0;
            var roomIds = chat == null ? null : chat["r"] as JsonArray;
            var rooms = world.Get("chatRooms") as JsonObject ?? new JsonObject();
            var lastId = knownId;
            var updates = new JsonArray();
            foreach (var room in rooms)
            {
                var named = false;
                foreach (var roomId in roomIds ?? new JsonArray())
                {
                    named |= roomId != null && (string)roomId == room.Key;
                }
                var messages = new JsonArray();
                foreach (var message in room.Value.AsArray())
                {
                    var id = (long)message["i"];
                    if (!named) continue;
                    lastId = Math.Max(lastId, id);
                    if (id > knownId) messages.Add(message.DeepClone());
                }
                if (messages.Count > 0) updates.Add(new JsonObject { ["r"] = room.Key, ["m"] = messages });
            }
            return new JsonObject { ["s"] = Session, ["i"] = lastId, ["r"] = updates };
        }

        private static JsonObject SendMessage(World world, JsonObject request)
        {
            var roomId = request != null && request["r"] != null ? (string)request["r"] : null;
            var text = request != null && request["m"] != null ? (string)request["m"] : null;
            var name = (string)world.Player["name"];
            var playerId = world.PlayerId;
            world.Edit(root =>
            {
                var rooms = root["chatRooms"] as JsonObject;
                if (rooms == null) root["chatRooms"] = rooms = new JsonObject();
                long lastId = 0;
                foreach (var room in rooms)
                    foreach (var message in room.Value.AsArray())
                        lastId = Math.Max(lastId, (long)message["i"]);
                if (!(rooms[roomId] is JsonArray)) rooms[roomId] = new JsonArray();
                rooms[roomId].AsArray().Add(new JsonObject
                {
                    ["i"] = lastId + 1,
                    ["t"] = World.Now(),
                    ["u"] = playerId,
                    ["s"] = 0,
                    ["n"] = name,
                    ["m"] = text
                });
                return 0;
            });
            return new JsonObject { ["s"] = true };
        }
    }
}
