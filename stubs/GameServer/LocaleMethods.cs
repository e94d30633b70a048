// Stands in for the game server's user locale and the static data's client localization ("cl"):
// - SetUserLocale (GameCmd input: the locale as a JSON string) keeps the locale as the player's, which the
//   auth stand-in's AuthenticateExtended and the next SignIn2 answer.
// - SignIn2 takes the locale the client signs in with (SignInDto {s social data {l locale}}), else the
//   player's, answers it as the sign-in's locale "c" and fills "cl" from the client's string table for it
//   (src/Resources/Strings/<two letters>.txt, copied to Strings/ beside this server), so both hold one table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class LocaleMethods
    {
        public static bool TryHandle(World world, string method, string body, out string reply)
        {
            reply = null;
            if (method != "SetUserLocale") return false;
            var locale = (string)JsonNode.Parse(body);
            world.Edit(root => root["player"]["locale"] = locale);
            reply = "null";
            return true;
        }

        /// <summary>The sign-in's locale: the client's, kept as the player's; sets signIn "c" and staticData "cl".</summary>
        public static void Apply(World world, JsonObject request, JsonObject signIn, JsonObject staticData)
        {
            var social = request == null ? null : request["s"] as JsonObject;
            var locale = social != null && social["l"] != null ? (string)social["l"] : null;
            if (string.IsNullOrEmpty(locale)) locale = (string)world.Player["locale"];
            world.Edit(root => root["player"]["locale"] = locale);
            signIn["c"] = locale;
            staticData["cl"] = Strings(locale);
        }

        /// <summary>The string table as the client's NGUI ByteReader reads it: "key = value" lines, "//" comments, "\n" escapes.</summary>
        private static JsonObject Strings(string locale)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Strings", locale.Substring(0, 2).ToLowerInvariant() + ".txt");
            var table = new JsonObject();
            if (!File.Exists(path)) return table;
            foreach (var line in File.ReadAllLines(path))
            {
                var split = line.IndexOf('=');
                if (line.StartsWith("//") || split < 0) continue;
                table[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim().Replace("\\n", "\n");
            }
            return table;
        }
    }
}
