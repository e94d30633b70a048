// Stands in for the game's auth server (and the tracker, which the client reaches at the same
// URL): the extended protocol (request AuthRequestDto {a,l,s,f,v,r,o}, reply AuthResponseDto
// {a actions, f fail, o value}), the plain protocol (the input and the output as JSON), and the
// bundle manifest. Replies are not signed; a fault is "e" + FaultDto {c,m}, a failed auth step
// the reply's "f" {c,m}.
// It knows the accounts of the data file (the player, "accounts") and those it makes while it runs
// (new guests), each {i id, a auth key, c cluster, n name, e e-mail, p password hash, f Facebook id,
// im incognito}, kept in memory under "accounts"; the clusters are "cluster" and "otherClusters".
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class AuthMethods
    {
        // DeviceAuthActionType values.
        private const int ReplaceClusterBlock = 1;
        private const int ReplaceClusterConnectionData = 2;
        private const int SetCurrentCluster = 10;
        private const int AskQuestion = 20;
        private const int SaveState = 200;

        // ErrorCode values the client knows.
        private const int WrongUserSecurityKey = -200;
        private const int UserNotFound = -201;
        private const int GlobalUserValidationFailed = -202;
        private const int EmailOrPasswordEmpty = -207;
        private const int GlobalIdIsBoundToAnotherSocialId = -210;
        private const int InvalidClusterId = -211;
        private const int EmailAlreadyInUse = -213;
        private const int FacebookCredentialsAreNotSet = -254;

        public static string Handle(World world, string method, string body)
        {
            if (method == "GetBundlesManifest")
            {
                return GetBundlesManifest(world, Parse(body));
            }

            JsonNode value;
            if (world.TryGetReply("authExt", method, out value))
            {
                var request = Parse(body);
                var input = request == null ? null : request["o"] as JsonObject;
                var actions = new JsonArray();
                JsonObject fail = null;
                if (method == "AuthenticateExtended")
                {
                    value = Authenticate(world, request, actions, out fail);
                }
                else if (method == "GetClustersInfo")
                {
                    foreach (var cluster in Clusters(world))
                    {
                        actions.Add(Action(ReplaceClusterConnectionData, "n", ConnectionData(cluster)));
                    }
                }
                else if (method == "AddViberInvitation")
                {
                    // AddViberInvitation.Output {n}: the next invitation is allowed a day later.
                    value = new JsonObject { ["n"] = World.Time(System.DateTime.UtcNow.AddDays(1)) };
                }
                else if (method == "ConnectToGlobalId")
                {
                    value = ConnectToGlobalId(world, request, input, actions, out fail);
                }
                else if (method == "ConnnectToFacebookEx")
                {
                    value = ConnectToFacebook(world, request, input, actions, out fail);
                }
                else if (method == "SetFacebookInviterExt")
                {
                    // SetFacebookInviterCmd.Output {i}: the account bound to the inviter's Facebook id.
                    var inviter = Find(world, a => input != null && Same(a["f"], input["r"]));
                    value = inviter == null ? new JsonObject() : new JsonObject { ["i"] = inviter["i"].DeepClone() };
                }
                else if (method == "SetAllowShowProfileExt")
                {
                    // SetAllowShowProfileCmd.Input {a}: whether others may see the profile (OptionsContext sends false for
                    // incognito); the incognito mode is kept for the next sign-in's social data.
                    var user = DeviceAccount(world, request, CurrentClusterId(world, request), out fail);
                    if (user != null) world.Edit(root => user["im"] = input != null && input["a"] != null && !(bool)input["a"]);
                }
                var reply = new JsonObject { ["a"] = actions, ["f"] = fail };
                if (value != null) reply["o"] = value;
                return reply.ToJsonString();
            }

            if (method == "GetClustersSocialIdsForFacebookIds")
            {
                return FacebookIdsToSocialIds(world, Parse(body)).ToJsonString();
            }

            if (world.TryGetReply("authPlain", method, out value))
            {
                return value == null ? "null" : value.ToJsonString();
            }

            return World.Fault(-1, "Method " + method + " is not served by the stand-in");
        }

        /// <summary>ManifestDto {d device info, m serialized manifest or null when the known hash matches, h hash}.</summary>
        private static string GetBundlesManifest(World world, JsonObject request)
        {
            var manifest = world.Get("manifest").ToJsonString();
            var hash = Signing.Md5(manifest);
            var knownHash = request != null && request["k"] != null ? (string)request["k"] : null;
            return new JsonObject
            {
                ["d"] = new JsonObject { ["s"] = string.Empty },
                ["m"] = knownHash == hash ? null : manifest,
                ["h"] = hash
            }.ToJsonString();
        }

        /// <summary>
        /// Signs in the account the request asks for (AuthenticateCmd.Input {ld explicit login: n new guest,
        /// c cluster, g e-mail, f Facebook}) or else the device's own user of that cluster (a device with none
        /// gets the player in the player's cluster and a new guest in another): puts it into the device's
        /// block of that cluster, makes that cluster current, sends the other clusters' connection data and
        /// saves the state; the value is an AuthenticateExtResultSuccessDto with the account's social data and
        /// game keys. An e-mail login that leaves the device's guest asks the data's question first
        /// ("authQuestion"); the answer's transparent data "stay" keeps the guest.
        /// </summary>
        private static JsonNode Authenticate(World world, JsonObject request, JsonArray actions, out JsonObject fail)
        {
            var player = world.Player;
            var input = request == null ? null : request["o"] as JsonObject;
            var login = input == null ? null : input["ld"] as JsonObject;
            var clusterId = login != null && login["c"] != null ? (int)login["c"] : CurrentClusterId(world, request);
            var cluster = Clusters(world).Find(c => (int)c["i"] == clusterId);
            if (cluster == null)
            {
                fail = Fail(InvalidClusterId, "No cluster " + clusterId);
                return null;
            }

            var current = DeviceAccount(world, request, clusterId, out fail);
            if (fail != null) return null;
            JsonObject account;
            var global = login == null ? null : login["g"] as JsonObject;
            var facebook = login == null ? null : login["f"] as JsonObject;
            if (login != null && login["n"] != null && (bool)login["n"])
            {
                account = NewAccount(world, clusterId);
            }
            else if (global != null)
            {
                account = Find(world, a => Same(a["e"], global["e"], true));
                if (account == null || !Same(account["p"], global["p"]))
                {
                    fail = Fail(GlobalUserValidationFailed, "Wrong e-mail or password");
                    return null;
                }
                if (current != null && IsGuest(current) && (long)current["i"] != (long)account["i"])
                {
                    var answer = Answer(request);
                    if (answer == null)
                    {
                        actions.Add(Action(AskQuestion, "q", world.Get("authQuestion")));
                        return null;
                    }
                    if (answer == "stay") account = current;
                }
            }
            else if (facebook != null)
            {
                // A Facebook id no account holds is bound to the device's user (the one the device would sign in).
                account = Find(world, a => Same(a["f"], facebook["i"]))
                          ?? current ?? (clusterId == ClusterId(world.Get("cluster")) ? PlayerAccount(world) : NewAccount(world, clusterId));
                world.Edit(root => account["f"] = facebook["i"].DeepClone());
            }
            else
            {
                account = current ?? (clusterId == ClusterId(world.Get("cluster")) ? PlayerAccount(world) : NewAccount(world, clusterId));
            }

            PutIntoBlock(world, request, account, actions);
            actions.Add(Action(SetCurrentCluster, "c", new JsonObject { ["c"] = clusterId }));
            foreach (var other in Clusters(world))
            {
                if (ClusterId(other) != clusterId) actions.Add(Action(ReplaceClusterConnectionData, "n", ConnectionData(other)));
            }
            actions.Add(new JsonObject { ["t"] = SaveState });

            return new JsonObject
            {
                ["s"] = new JsonObject
                {
                    ["sd"] = new JsonObject
                    {
                        ["i"] = "um" + account["i"],
                        ["n"] = (string)account["n"],
                        ["l"] = (string)player["locale"],
                        ["f"] = account["f"] == null ? null : account["f"].DeepClone(),
                        ["im"] = account["im"] != null && (bool)account["im"]
                    },
                    ["a"] = (string)player["gameAuthKey"],
                    ["s"] = (string)player["gameAuthSeed"]
                }
            };
        }

        /// <summary>
        /// ConnectToGlobalIdCmd.Input {n create new, c {e e-mail, p password hash}}: binds the e-mail to the
        /// device's user (a new one must be free; an existing one must be this user's, with its password) and
        /// sends the block with it; Output {c confirmed}.
        /// </summary>
        private static JsonNode ConnectToGlobalId(World world, JsonObject request, JsonObject input, JsonArray actions, out JsonObject fail)
        {
            var user = DeviceAccount(world, request, CurrentClusterId(world, request), out fail);
            var credentials = input == null ? null : input["c"] as JsonObject;
            if (fail != null) return null;
            if (user == null)
            {
                fail = Fail(UserNotFound, "The device has no user");
                return null;
            }
            if (credentials == null || string.IsNullOrEmpty((string)credentials["e"]) || string.IsNullOrEmpty((string)credentials["p"]))
            {
                fail = Fail(EmailOrPasswordEmpty, "E-mail or password is empty");
                return null;
            }
            var owner = Find(world, a => Same(a["e"], credentials["e"], true));
            if (input["n"] != null && (bool)input["n"])
            {
                if (owner != null)
                {
                    fail = Fail(EmailAlreadyInUse, "The e-mail is already in use");
                    return null;
                }
                world.Edit(root =>
                {
                    user["e"] = credentials["e"].DeepClone();
                    return user["p"] = credentials["p"].DeepClone();
                });
            }
            else if (owner == null || !Same(owner["p"], credentials["p"]))
            {
                fail = Fail(GlobalUserValidationFailed, "Wrong e-mail or password");
                return null;
            }
            else if ((long)owner["i"] != (long)user["i"])
            {
                fail = Fail(GlobalIdIsBoundToAnotherSocialId, "The e-mail belongs to another account");
                return null;
            }
            PutIntoBlock(world, request, user, actions);
            actions.Add(new JsonObject { ["t"] = SaveState });
            return new JsonObject { ["c"] = user["cf"] != null && (bool)user["cf"] };
        }

        /// <summary>
        /// ConnectFacebookCmd.Input {r {k known account id}, p allow showing the profile (ConfirmAccountPopupContext passes
        /// its AllowShowProfile)}, with the signed-in Facebook user as the
        /// request's "f": binds that Facebook id to the device's user and sends the block with it; when another
        /// account holds it, Output {e {i that account, e its e-mail bound}} unless the request names that
        /// account as known, which moves the binding here.
        /// </summary>
        private static JsonNode ConnectToFacebook(World world, JsonObject request, JsonObject input, JsonArray actions, out JsonObject fail)
        {
            var facebook = request == null ? null : request["f"] as JsonObject;
            var user = DeviceAccount(world, request, CurrentClusterId(world, request), out fail);
            if (fail != null) return null;
            if (facebook == null || user == null)
            {
                fail = Fail(FacebookCredentialsAreNotSet, "No Facebook user or device user");
                return null;
            }
            var owner = Find(world, a => Same(a["f"], facebook["i"]));
            var known = input == null ? null : input["r"] as JsonObject;
            if (owner != null && (long)owner["i"] != (long)user["i"] && (known == null || (long)known["k"] != (long)owner["i"]))
            {
                return new JsonObject { ["e"] = new JsonObject { ["i"] = owner["i"].DeepClone(), ["e"] = owner["e"] != null } };
            }
            world.Edit(root =>
            {
                if (owner != null) owner.Remove("f");
                if (known != null) user["im"] = input["p"] != null && !(bool)input["p"];
                return user["f"] = facebook["i"].DeepClone();
            });
            PutIntoBlock(world, request, user, actions);
            actions.Add(new JsonObject { ["t"] = SaveState });
            return new JsonObject();
        }

        /// <summary>GetFacebookUsersCmd: Input {a app, f Facebook ids}, Output {f: Facebook id -> [{i account, c cluster}]}.</summary>
        private static JsonObject FacebookIdsToSocialIds(World world, JsonObject request)
        {
            var map = new JsonObject();
            foreach (var id in (request == null ? null : request["f"] as JsonArray) ?? new JsonArray())
            {
                var users = new JsonArray();
                foreach (var account in Accounts(world).FindAll(a => Same(a["f"], id)))
                {
                    users.Add(new JsonObject { ["i"] = account["i"].DeepClone(), ["c"] = account["c"].DeepClone() });
                }
                if (users.Count > 0) map[id.ToJsonString().Trim('"')] = users;
            }
            return new JsonObject { ["f"] = map };
        }

        /// <summary>
        /// The cluster block {g guest, n non-guest, h hash, c cluster} with the account as the device's user: a
        /// guest replaces the block's users; an account bound to an e-mail or Facebook is the non-guest beside
        /// the device's guest.
        /// </summary>
        private static void PutIntoBlock(World world, JsonObject request, JsonObject account, JsonArray actions)
        {
            var clusterId = (int)account["c"];
            var cluster = Clusters(world).Find(c => ClusterId(c) == clusterId);
            var block = new JsonObject { ["h"] = Signing.Md5(cluster.ToJsonString()), ["c"] = cluster };
            var user = new JsonObject { ["c"] = new JsonObject { ["i"] = account["i"].DeepClone(), ["a"] = account["a"].DeepClone() } };
            if (IsGuest(account))
            {
                block["g"] = user;
            }
            else
            {
                if (account["e"] != null) user["g"] = new JsonObject { ["e"] = account["e"].DeepClone(), ["p"] = account["p"].DeepClone() };
                var facebook = request == null ? null : request["f"] as JsonObject;
                if (account["f"] != null) user["f"] = new JsonObject { ["i"] = account["f"].DeepClone(), ["a"] = facebook == null ? null : facebook["a"].DeepClone() };
                block["n"] = user;
                var guest = StateUser(request, clusterId, "g");
                if (guest != null && (long)guest["c"]["i"] != (long)account["i"]) block["g"] = guest.DeepClone();
            }
            actions.Add(Action(ReplaceClusterBlock, "r", new JsonObject { ["c"] = clusterId, ["u"] = block }));
        }

        /// <summary>
        /// The account of the device's user in the cluster (the block's non-guest, else its guest), or null when
        /// the device holds none there; a user whose key does not match fails.
        /// </summary>
        private static JsonObject DeviceAccount(World world, JsonObject request, int clusterId, out JsonObject fail)
        {
            fail = null;
            var user = StateUser(request, clusterId, "n") ?? StateUser(request, clusterId, "g");
            if (user == null) return null;
            var account = Find(world, a => Same(a["i"], user["c"]["i"]));
            if (account == null) fail = Fail(UserNotFound, "No user " + user["c"]["i"]);
            else if (!Same(account["a"], user["c"]["a"])) fail = Fail(WrongUserSecurityKey, "Wrong key of user " + user["c"]["i"]);
            return fail == null ? account : null;
        }

        /// <summary>The device state's (request "s") user of the block (g guest, n non-guest) of the cluster, with credentials.</summary>
        private static JsonObject StateUser(JsonObject request, int clusterId, string key)
        {
            var state = request == null ? null : request["s"] as JsonObject;
            var blocks = state == null ? null : state["u"] as JsonObject;
            var block = blocks == null ? null : blocks[clusterId.ToString()] as JsonObject;
            var user = block == null ? null : block[key] as JsonObject;
            return user != null && user["c"] is JsonObject ? user : null;
        }

        /// <summary>The device state's current cluster, else the data's cluster.</summary>
        private static int CurrentClusterId(World world, JsonObject request)
        {
            var state = request == null ? null : request["s"] as JsonObject;
            return state != null && state["c"] != null ? (int)state["c"] : ClusterId(world.Get("cluster"));
        }

        /// <summary>The transparent data of the option chosen in answer to the question (request "r" [{q {i, s, p}}]).</summary>
        private static string Answer(JsonObject request)
        {
            var results = request == null ? null : request["r"] as JsonArray;
            foreach (var result in results ?? new JsonArray())
            {
                var question = result == null ? null : result["q"] as JsonObject;
                if (question != null) return question["p"] == null ? string.Empty : (string)question["p"];
            }
            return null;
        }

        private static bool IsGuest(JsonObject account)
        {
            return account["e"] == null && account["f"] == null;
        }

        private static JsonObject PlayerAccount(World world)
        {
            return Find(world, a => (long)a["i"] == world.PlayerId);
        }

        /// <summary>A new guest in the cluster, with the next free id from 3001 (below, the data's players) and a key of its own.</summary>
        private static JsonObject NewAccount(World world, int clusterId)
        {
            var accounts = Accounts(world);
            return world.Edit(root =>
            {
                long id = 3000;
                foreach (var a in accounts) id = System.Math.Max(id, (long)a["i"]);
                var account = new JsonObject
                {
                    ["i"] = id + 1, ["a"] = System.Guid.NewGuid().ToString("N"), ["c"] = clusterId, ["n"] = "Guest " + (id + 1)
                };
                root["accounts"].AsArray().Add(account);
                return account;
            });
        }

        private static JsonObject Find(World world, System.Predicate<JsonObject> match)
        {
            return Accounts(world).Find(match);
        }

        /// <summary>The accounts themselves (not copies): the player first, then the data's others and the new ones.</summary>
        private static List<JsonObject> Accounts(World world)
        {
            return world.Edit(root =>
            {
                var accounts = root["accounts"] as JsonArray;
                if (accounts == null || accounts.Count == 0 || (long)accounts[0]["i"] != world.PlayerId)
                {
                    var player = root["player"];
                    var list = new JsonArray(new JsonObject
                    {
                        ["i"] = player["id"].DeepClone(), ["a"] = player["deviceKey"].DeepClone(),
                        ["c"] = ClusterId(root["cluster"]), ["n"] = player["name"].DeepClone()
                    });
                    foreach (var other in accounts ?? new JsonArray()) list.Add(other.DeepClone());
                    root["accounts"] = accounts = list;
                }
                var result = new List<JsonObject>();
                foreach (var account in accounts) result.Add(account.AsObject());
                return result;
            });
        }

        private static List<JsonObject> Clusters(World world)
        {
            var clusters = new List<JsonObject> { world.Get("cluster").AsObject() };
            foreach (var other in world.Get("otherClusters") as JsonArray ?? new JsonArray())
            {
                clusters.Add(other.DeepClone().AsObject());
            }
            return clusters;
        }

        private static int ClusterId(JsonNode cluster)
        {
            return (int)cluster["i"];
        }

        private static bool Same(JsonNode a, JsonNode b, bool ignoreCase = false)
        {
            if (a == null || b == null) return false;
            return string.Equals(a.ToJsonString().Trim('"'), b.ToJsonString().Trim('"'),
                ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal);
        }

        private static JsonObject Fail(int code, string message)
        {
            return new JsonObject { ["c"] = code, ["m"] = message };
        }

        private static JsonObject ConnectionData(JsonObject cluster)
        {
            return new JsonObject { ["h"] = Signing.Md5(cluster.ToJsonString()), ["d"] = cluster };
        }

        private static JsonObject Action(int type, string key, JsonNode parameters)
        {
            return new JsonObject { ["t"] = type, [key] = parameters };
        }

        internal static JsonObject Parse(string body)
        {
            if (string.IsNullOrWhiteSpace(body)) return null;
            return JsonNode.Parse(body) as JsonObject;
        }
    }
}
