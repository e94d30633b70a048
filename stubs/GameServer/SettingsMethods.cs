// Stands in for the game server's notification settings "UnityNotificationManager.SaveSettings"
// (SetNotificationSettingsCmd.Input {s notification type -> state, g internal switch -> off}): keeps what is sent
// in the player's game data (UserGameData u: UnityNotificationData {m settings, g internal settings}) for the run,
// so the next sign-in carries the choices, and answers no result, as the data file's reply table did.
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class SettingsMethods
    {
        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            if (method != "UnityNotificationManager.SaveSettings") return false;
            // The command has no result, so its input goes out as the whole body.
            var input = request;
            world.Edit(root =>
            {
                var stored = root["user"]["g"]["u"].AsObject();
                // As the client keeps them: each map sent replaces the one stored.
                if (input != null && input["s"] != null) stored["m"] = input["s"].DeepClone();
                if (input != null && input["g"] != null) stored["g"] = input["g"].DeepClone();
                return stored;
            });
            reply = "null";
            return true;
        }
    }
}
