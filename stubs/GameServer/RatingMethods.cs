// Stands in for the game server's ratings, from the players and alliances the data file holds: "ratings" gives the
// rated players (i id; p points by rating type, each [all time, this week,
// last week] as RatingPeriod counts) and the prizes by rating type (prizes: places 1, 2, ...); a rated player's note is
// the one GetNotes gives (NotesMethods.UserNote, from the stored player's or other player's data). Alliances
// ("alliances": n note, v rating value) are rated by their value (influence, type 14) and by the locations they hold
// (pure territory, type 15).
// - Rating.GetTop {t type, r period, u entity, m move, c count}: GetRatingTopCmd.Output {t items {u id, p points}
//   best first, from the entity on (after it when m is 1), d the alliances' territory beside their influence,
//   u the players' notes, a the alliances' notes}.
// - Rating.GetUserRatingsWithPosition (user id): UserRatingsOutput {a attacker, d defender, r robber, b raids:
//   {n, e all-time points and place, p, l this week's, o, a last week's}}; null for a player not rated.
// - Rating.FindAlliances {n name, f from, c count} / Rating.FindAlliance {a alliance id, c count}: the alliances
//   whose name or short name holds the text (from f) or the page that holds the alliance, as tops by type
//   {14, 15: {t items, p start position, i each item's place in the whole rating}} with the alliances' notes (a)
//   and no owners' notes (o, u).
// The rating methods are game (not user) commands: the request body is the command's input itself.
// - Rating.GetPrizes (type) {t, p prizes} and Rating.GetPrizes2 (types) [{t, p}].
// Tournaments ("ratings"."tournaments" by prototype: l the league, u the other players' points, a the alliances'):
// the player's points and league are those of its stored tournament quest state (go, l). Replies are RatingOutput.
// - Rating.GetUsersTournamentRating {i prototype, l league, c count}: the league's players best first as the top
//   prototype * 100 + league, with their notes (u).
// - Rating.GetAlliancesTournamentRating {i, l, c}: the league's alliances as the top 2000000000 + prototype * 100 +
//   league, with their notes (a).
// - Rating.GetAllianceUsersTournamentRating {i, a alliance, c}: the players of the alliance as the top
//   prototype * 1000000 + alliance, with their notes.
// - Rating.GetAllianceInTournamentRating {i, a alliance}: the alliance alone at its place in the league's alliances, as
//   the top 2000000000 + prototype * 100 + league (p and i its place), with its note (a); empty for an alliance not rated.
// - Rating.GetTournamentRatingBonuses (prototype): {lrb, larb} the quest's prizes by place per league (lrb, arb).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class RatingMethods
    {
        private const int AllianceInfluence = 14;
        private const int AlliancePureTerritory = 15;

        /// <summary>The rating methods are game (not user) commands: the request body is the command's input itself.</summary>
        public static bool TryHandle(World world, string method, string body, out string reply)
        {
            reply = null;
            var input = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
            JsonNode value;
            switch (method)
            {
                case "Rating.GetTop":
                    value = Top(world, (int)Long(input, "t"), (int)Long(input, "r"), Long(input, "u"), (int)Long(input, "m"), (int)Long(input, "c"));
                    break;
                case "Rating.GetUserRatingsWithPosition":
                    value = UserRatings(world, (long)input);
                    break;
                case "Rating.FindAlliances":
                    var name = ((string)input["n"] ?? "").ToLowerInvariant();
                    var found = AllianceTops(world, Alliances(world).Where(a => Names(a, name)).ToList(), (int)Long(input, "f"), (int)Long(input, "c"));
                    found["o"] = new JsonArray();
                    value = found;
                    break;
                case "Rating.FindAlliance":
                    var alliances = Alliances(world);
                    var index = alliances.FindIndex(a => (long)a["n"]["i"] == Long(input, "a"));
                    var count = (int)Long(input, "c");
                    var page = AllianceTops(world, index < 0 ? new List<JsonNode>() : alliances, index < 0 ? 0 : index / count * count, count);
                    page["u"] = new JsonArray();
                    value = page;
                    break;
                case "Rating.GetUsersTournamentRating":
                case "Rating.GetAlliancesTournamentRating":
                case "Rating.GetAllianceUsersTournamentRating":
                    value = TournamentTop(world, method, input);
                    break;
                case "Rating.GetAllianceInTournamentRating":
                    value = AllianceInTournament(world, input);
                    break;
                case "Rating.GetTournamentRatingBonuses":
                    var quest = (world.Get("signIn")["q"] as JsonArray).First(q => (int)q["i"] == (int)input);
                    value = new JsonObject { ["lrb"] = quest["lrb"] == null ? new JsonArray() : quest["lrb"].DeepClone(), ["larb"] = quest["arb"] == null ? new JsonArray() : quest["arb"].DeepClone() };
                    break;
                case "Rating.GetPrizes":
                    value = Prizes(world, (int)input);
                    break;
                case "Rating.GetPrizes2":
                    value = new JsonArray((input as JsonArray).Select(t => (JsonNode)Prizes(world, (int)t)).ToArray());
                    break;
                default:
                    return false;
            }
            reply = value == null ? "null" : value.ToJsonString();
            return true;
        }

        private static JsonObject Top(World world, int type, int period, long entity, int move, int count)
        {
            if (type >= 10)
            {
                var alliances = Alliances(world);
                var page = Page(alliances.Select(a => (long)a["n"]["i"]).ToList(), entity, move, count);
                return new JsonObject
                {
                    ["t"] = Items(page.Select(i => alliances[i]), a => (long)a["n"]["i"], a => AlliancePoints(world, a, type)),
                    ["d"] = type == AllianceInfluence ? Items(page.Select(i => alliances[i]), a => (long)a["n"]["i"], a => AlliancePoints(world, a, AlliancePureTerritory)) : null,
                    ["u"] = new JsonArray(),
                    ["a"] = new JsonArray(page.Select(i => alliances[i]["n"].DeepClone()).ToArray())
                };
            }
            var users = Users(world).OrderByDescending(u => Points(u, type, period)).ToList();
            var userPage = Page(users.Select(u => (long)u["i"]).ToList(), entity, move, count);
            return new JsonObject
            {
                ["t"] = Items(userPage.Select(i => users[i]), u => (long)u["i"], u => Points(u, type, period)),
                ["u"] = new JsonArray(userPage.Select(i => (JsonNode)Note(users[i])).ToArray()),
                ["a"] = new JsonArray()
            };
        }

        /// <summary>The indexes of the page: from the top, or from the entity on (after it when move is 1).</summary>
        private static List<int> Page(List<long> ids, long entity, int move, int count)
        {
            var start = entity == 0 ? 0 : Math.Max(0, ids.IndexOf(entity)) + move;
            return Enumerable.Range(start, Math.Max(0, Math.Min(count, ids.Count - start))).ToList();
        }

        private static JsonArray Items(IEnumerable<JsonNode> entities, Func<JsonNode, long> id, Func<JsonNode, long> points)
        {
            return new JsonArray(entities.Select(e => (JsonNode)new JsonObject { ["u"] = id(e), ["p"] = points(e) }).ToArray());
        }

        private static JsonObject UserRatings(World world, long userId)
        {
            var users = Users(world);
            var user = users.FirstOrDefault(u => (long)u["i"] == userId);
            if (user == null) return null;
            Func<int, JsonObject> rating = type =>
            {
                Func<int, int> place = period => 1 + users.Count(u => Points(u, type, period) > Points(user, type, period));
                return new JsonObject
                {
                    ["n"] = Points(user, type, 0), ["e"] = place(0),
                    ["p"] = Points(user, type, 1), ["l"] = place(1),
                    ["o"] = Points(user, type, 2), ["a"] = place(2)
                };
            };
            return new JsonObject { ["a"] = rating(1), ["d"] = rating(2), ["r"] = rating(3), ["b"] = rating(5) };
        }

        private static JsonObject AllianceTops(World world, List<JsonNode> alliances, int from, int count)
        {
            var page = alliances.Skip(from).Take(count).ToList();
            var ranking = Alliances(world).Select(a => (long)a["n"]["i"]).ToList();
            Func<JsonArray> positions = () => new JsonArray(page.Select(a => (JsonNode)ranking.IndexOf((long)a["n"]["i"])).ToArray());
            return new JsonObject
            {
                ["t"] = new JsonObject
                {
                    [AllianceInfluence.ToString()] = new JsonObject { ["t"] = Items(page, a => (long)a["n"]["i"], a => AlliancePoints(world, a, AllianceInfluence)), ["p"] = from, ["i"] = positions() },
                    [AlliancePureTerritory.ToString()] = new JsonObject { ["t"] = Items(page, a => (long)a["n"]["i"], a => AlliancePoints(world, a, AlliancePureTerritory)), ["p"] = from, ["i"] = positions() }
                },
                ["a"] = new JsonArray(page.Select(a => a["n"].DeepClone()).ToArray())
            };
        }

        /// <summary>A tournament's players of a league, its alliances of a league, or its players of an alliance, best first.</summary>
        private static JsonObject TournamentTop(World world, string method, JsonNode input)
        {
            var prototype = (int)Long(input, "i");
            var league = Long(input, "l");
            var tournament = world.Get("ratings")["tournaments"][prototype.ToString()];
            var users = world.Edit(NotesMethods.UserNotes);
            var state = (world.Get("user")["g"]["qd"]["q"] as JsonArray).First(q => (int)q["i"] == prototype)["c"][0]["u"];
            var players = (tournament["u"] as JsonArray).Select(u => new { Id = (long)u["i"], Points = (long)u["p"] }).ToList();
            if (Long(state, "l") == (long)tournament["l"]) players.Add(new { Id = world.PlayerId, Points = Long(state, "go") });
            var notes = new JsonArray();
            var alliances = new JsonArray();
            long top;
            IEnumerable<JsonNode> items;
            if (method == "Rating.GetAlliancesTournamentRating")
            {
                top = 2000000000L + prototype * 100 + league;
                var entries = league == (long)tournament["l"] ? (tournament["a"] as JsonArray).ToList() : new List<JsonNode>();
                items = entries.Select(a => (JsonNode)new JsonObject { ["u"] = a["i"].DeepClone(), ["p"] = a["p"].DeepClone() });
                foreach (var a in entries) alliances.Add(Alliances(world).First(x => (long)x["n"]["i"] == (long)a["i"])["n"].DeepClone());
            }
            else
            {
                var alliance = Long(input, "a");
                top = method == "Rating.GetUsersTournamentRating" ? prototype * 100 + league : prototype * 1000000L + alliance;
                var chosen = players.Where(p => method == "Rating.GetUsersTournamentRating"
                    ? league == (long)tournament["l"]
                    : users.Any(n => (long)n["i"] == p.Id && n["x"] != null && (long)n["x"] == alliance)).ToList();
                items = chosen.Select(p => (JsonNode)new JsonObject { ["u"] = p.Id, ["p"] = p.Points });
                foreach (var p in chosen) notes.Add(users.First(n => (long)n["i"] == p.Id).DeepClone());
            }
            var count = (int)Long(input, "c");
            var ranked = new JsonArray(items.OrderByDescending(i => (long)i["p"]).Take(count).ToArray());
            return new JsonObject
            {
                ["t"] = new JsonObject { [top.ToString()] = new JsonObject { ["t"] = ranked, ["p"] = 0 } },
                ["u"] = notes,
                ["a"] = alliances
            };
        }

        /// <summary>One alliance at its place among the tournament league's alliances, best first.</summary>
        private static JsonObject AllianceInTournament(World world, JsonNode input)
        {
            var prototype = (int)Long(input, "i");
            var alliance = Long(input, "a");
            var tournament = world.Get("ratings")["tournaments"][prototype.ToString()];
            var ranked = (tournament["a"] as JsonArray).OrderByDescending(a => (long)a["p"]).ToList();
            var place = ranked.FindIndex(a => (long)a["i"] == alliance);
            var top = new JsonObject { ["t"] = new JsonArray(), ["p"] = Math.Max(0, place), ["i"] = new JsonArray() };
            var notes = new JsonArray();
            if (place >= 0)
            {
                ((JsonArray)top["t"]).Add(new JsonObject { ["u"] = alliance, ["p"] = ranked[place]["p"].DeepClone() });
                ((JsonArray)top["i"]).Add(place);
                notes.Add(Alliances(world).First(x => (long)x["n"]["i"] == alliance)["n"].DeepClone());
            }
            return new JsonObject
            {
                ["t"] = new JsonObject { [(2000000000L + prototype * 100 + (long)tournament["l"]).ToString()] = top },
                ["u"] = new JsonArray(),
                ["a"] = notes
            };
        }

        private static JsonObject Prizes(World world, int type)
        {
            var prizes = world.Get("ratings")["prizes"][type.ToString()];
            return new JsonObject { ["t"] = type, ["p"] = prizes == null ? new JsonArray() : prizes.DeepClone() };
        }

        private static bool Names(JsonNode alliance, string text)
        {
            return ((string)alliance["n"]["n"] ?? "").ToLowerInvariant().Contains(text) || ((string)alliance["n"]["s"] ?? "").ToLowerInvariant().Contains(text);
        }

        /// <summary>The alliances best first by their rating value.</summary>
        private static List<JsonNode> Alliances(World world)
        {
            return (world.Get("alliances") as JsonArray).OrderByDescending(a => Long(a, "v")).ToList();
        }

        private static long AlliancePoints(World world, JsonNode alliance, int type)
        {
            if (type != AlliancePureTerritory) return Long(alliance, "v");
            var locations = world.Get("locations") as JsonArray;
            return locations == null ? 0 : locations.Count(l => l["g"]["c"] != null && (long)l["g"]["c"] == (long)alliance["n"]["i"]);
        }

        /// <summary>The rated players, each with its note as GetNotes gives it (from the stored player or other player).</summary>
        private static List<JsonNode> Users(World world)
        {
            var users = (world.Get("ratings")["users"] as JsonArray).ToList();
            var notes = world.Edit(NotesMethods.UserNotes);
            foreach (var user in users)
            {
                var note = notes.FirstOrDefault(n => (long)n["i"] == (long)user["i"]);
                if (note != null) user["n"] = note;
            }
            return users;
        }

        private static JsonNode Note(JsonNode user)
        {
            var note = user["n"].DeepClone().AsObject();
            note["i"] = user["i"].DeepClone();
            return note;
        }

        /// <summary>A number of the request or the data (read from its text: the stand-in's own edits store ints), 0 when it is left out.</summary>
        private static long Long(JsonNode input, string key)
        {
            return input == null || input[key] == null ? 0 : (long)World.Number(input[key]);
        }

        private static long Points(JsonNode user, int type, int period)
        {
            var points = user["p"][type.ToString()] as JsonArray;
            return points == null || period >= points.Count ? 0 : (long)points[period];
        }
    }
}
