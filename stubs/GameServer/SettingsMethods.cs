// Stands in for the game server's keeping of what the client saves for the next sign-in: the game settings a
// user command carries (RequestDto {r revision, s UserGameSettings: sound, music, animation, ...}) become the
// user's (user.g.s), and UnityNotificationManager.SaveSettings (the input itself: {s push settings by group,
// g in-game settings by group})
// goes into the user's notification data (user.g.u: m push, g in-game), replacing what was there; its reply is
// empty, as the client's GameCmdNoResult reads it.
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class SettingsMethods
    {
        public static void ApplySettings(World world, JsonObject request)
        {
            var settings = request == null || !request.ContainsKey("r") ? null : request["s"] as JsonObject;
            if (settings == null) return;
            world.Edit(root => root["user"]["g"]["s"] = settings.DeepClone());
        }

        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            if (method != "UnityNotificationManager.SaveSettings") return false;
            world.Edit(root =>
            {
                var data = root["user"]["g"]["u"] as JsonObject;
                if (data == null) root["user"]["g"]["u"] = data = new JsonObject();
                if (request != null && request["s"] != null) data["m"] = request["s"].DeepClone();
                if (request != null && request["g"] != null) data["g"] = request["g"].DeepClone();
                return data;
            });
            reply = "null";
            return true;
        }
    }
}
