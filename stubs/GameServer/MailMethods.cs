// Stands in for the game server's mailbox: the player's messages and black list kept in the data
// file's user data ("md": m messages, b black list, each message {h header: i id, r read; b body:
// t type, d time, f from, o to, x text, ...}). Every user or message request may carry the ids the
// client read (m) and removed (z), and the news it read (y), which leave the unread news ids (gm: u);
// MessageSend stores a private message and answers it back, GetConversation lists the private
// messages with one user, GetNewestMessages the reports, and the black list methods change the list.
// Replies are the message lists MessageResponse reads. Store keeps a message in any player's mail (the
// alliance's messages, Alliance.SendMessage).
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class MailMethods
    {
        private const int UserMessage = 10;

        /// <summary>
        /// Marks read and removes the messages a user request (RequestDto) or message request
        /// (MessagesDto) names in m and z, and keeps the news named in y read; both carry the known revision r.
        /// </summary>
        public static void ApplyReadAndRemoved(World world, JsonObject request)
        {
            if (request == null || !request.ContainsKey("r")) return;
            var read = Ids(request["m"]);
            var removed = Ids(request["z"]);
            var newsRead = Ids(request["y"]);
            if (read.Length == 0 && removed.Length == 0 && newsRead.Length == 0) return;

            world.Edit(root =>
            {
                var messages = Messages(root["user"]["g"]);
                foreach (var message in messages.ToList())
                {
                    var id = (long)message["h"]["i"];
                    if (removed.Contains(id)) messages.Remove(message);
                    else if (read.Contains(id)) message["h"]["r"] = true;
                }
                var unreadNews = root["user"]["g"]["gm"] == null ? null : root["user"]["g"]["gm"]["u"] as JsonArray;
                foreach (var item in unreadNews == null ? new JsonNode[0] : unreadNews.Where(i => newsRead.Contains((long)i)).ToArray()) unreadNews.Remove(item);
                return 0;
            });
        }

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            var value = request == null ? null : request["o"];
            switch (method)
            {
                case "MessageSend":
                    reply = world.Edit(root => Send(root, world.PlayerId, value as JsonObject)).ToJsonString();
                    return true;
                case "GetConversation":
                    var userId = value == null || value["u"] == null ? 0 : (long)value["u"];
                    reply = world.Edit(root => Select(root, m => IsPrivate(m) && (From(m) == userId || To(m) == userId))).ToJsonString();
                    return true;
                case "GetNewestMessages":
                    reply = world.Edit(root => Select(root, m => !IsPrivate(m))).ToJsonString();
                    return true;
                case "MessageBlackListAdd":
                case "MessageBlackListRemove":
                    var blocked = value == null ? 0 : (long)value;
                    world.Edit(root =>
                    {
                        var list = MessageData(root["user"]["g"])["b"] as JsonArray;
                        if (list == null) MessageData(root["user"]["g"])["b"] = list = new JsonArray();
                        foreach (var item in list.Where(i => (long)i == blocked).ToList()) list.Remove(item);
                        if (method == "MessageBlackListAdd") list.Add(blocked);
                        return 0;
                    });
                    reply = "[]";
                    return true;
            }
            reply = null;
            return false;
        }

        /// <summary>Stores the message from the player with a new id and the server time; answers [message].</summary>
        private static JsonArray Send(JsonObject root, long playerId, JsonObject message)
        {
            var body = message == null || message["b"] == null ? new JsonObject() : message["b"].DeepClone().AsObject();
            body["t"] = UserMessage;
            body["d"] = World.Now();
            body["f"] = playerId;
            return new JsonArray(Store(root["user"]["g"], body, true).DeepClone());
        }

        /// <summary>Stores a message body in a player's mail (the game data's md.m) with the mail's next id, read or not; returns it.</summary>
        public static JsonObject Store(JsonNode gameData, JsonObject body, bool read)
        {
            var messages = Messages(gameData);
            var id = messages.Select(m => (long)m["h"]["i"]).DefaultIfEmpty(0).Max() + 1;
            var stored = new JsonObject
            {
                ["h"] = new JsonObject { ["i"] = id, ["r"] = read, ["u"] = null, ["v"] = 0 },
                ["b"] = body
            };
            messages.Add(stored);
            return stored;
        }

        private static JsonArray Select(JsonObject root, System.Func<JsonNode, bool> filter)
        {
            return new JsonArray(Messages(root["user"]["g"]).Where(filter).Select(m => m.DeepClone()).ToArray());
        }

        private static bool IsPrivate(JsonNode message)
        {
            return message["b"] != null && message["b"]["t"] != null && (int)message["b"]["t"] == UserMessage;
        }

        private static long? From(JsonNode message)
        {
            return message["b"]["f"] == null ? (long?)null : (long)message["b"]["f"];
        }

        private static long? To(JsonNode message)
        {
            return message["b"]["o"] == null ? (long?)null : (long)message["b"]["o"];
        }

        private static JsonObject MessageData(JsonNode gameData)
        {
            var data = gameData["md"] as JsonObject;
            if (data == null) gameData["md"] = data = new JsonObject();
            return data;
        }

        private static JsonArray Messages(JsonNode gameData)
        {
            var data = MessageData(gameData);
            var messages = data["m"] as JsonArray;
            if (messages == null) data["m"] = messages = new JsonArray();
            return messages;
        }

        private static long[] Ids(JsonNode node)
        {
            var array = node as JsonArray;
            if (array == null) return new long[0];
            return array.Where(i => i != null && i.GetValueKind() == System.Text.Json.JsonValueKind.Number).Select(i => (long)i).ToArray();
        }
    }
}
