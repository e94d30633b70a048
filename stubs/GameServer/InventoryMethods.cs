// Stands in for the game server's hero inventory, on the player's stored inventory (user g vn: r items by id {t type,
// c construction {l level, s start, f finish, d destruction}, v {s slot, e sealed, a/d base bonuses}}, a slots by id
// {i, u locked}, s the sealed items' data by id {r rareness, g groups}, l the last unlocked slot, d dust), kept for the
// run; replies are user replies under the next revision:
// - Every request first settles the stored items whose powder or upgrade has finished, as the client's normalization
//   does (NEventInventoryItemFinished): a powdered item leaves the items and its level's powder dust (its type's ri li
//   at the item's level: sb) joins the dust; an upgraded one goes up a level.
// - PowderInventoryItem (Input {i item}): the item is powdered from now for its level's destruction seconds (static
//   si lc: d of the level after it, as the client reads them); Output {t finish, d the stored dust}.
// - UpgradeInventoryItem (Input {i item}): the dust price the client charges (lc u of the level after the next) is
//   taken from the stored dust and the item upgrades from now for the next level's construction seconds (lc c);
//   Output {d price, t finish}.
// - UnsealInventoryItem (Input {i item}): the sealed item becomes the first static item type (sot ri) of the chest's
//   rareness, with that type's least base bonuses (ri ma, md); its sealed data goes and the player's oldest key of the
//   type's rareness and tier (bm by; static bk i e {r rareness, t tier: ri rs}) is used up; Output {i type, a, d}.
// - RemoveInventoryItem (Input {i item}): the item and its sealed data go.
// - MoveInventoryItemToActiveSlot, MoveInventoryItemFromActiveSlot, MoveInventoryItemToStorageSlot (Input {i item,
//   s slot}): the item's slot (v s) becomes the requested one, as the commands' PreEdit sets it; no Output.
// - BuyInventoryStorageSlots: the slots after the last unlocked one, as many as signIn z
//   inventory_purchase_storage_slot_count, are unlocked for the sum of their static prices (id is p), taken from the
//   stored resources; Output {p price}.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static class InventoryMethods
    {
        public static bool TryHandle(World world, string method, JsonObject request, out string reply)
        {
            reply = null;
            world.Edit(Finish);
            var input = request == null ? null : request["o"] as JsonObject;
            var id = input == null || input["i"] == null ? "" : input["i"].ToString();
            JsonNode output;
            switch (method)
            {
                case "PowderInventoryItem": output = world.Edit(root => Powder(root, world, id)); break;
                case "UpgradeInventoryItem": output = world.Edit(root => Upgrade(root, world, id)); break;
                case "UnsealInventoryItem": output = world.Edit(root => Unseal(root, id)); break;
                case "RemoveInventoryItem": output = world.Edit(root => Remove(root, id)); break;
                case "MoveInventoryItemToActiveSlot":
                case "MoveInventoryItemFromActiveSlot":
                case "MoveInventoryItemToStorageSlot": output = world.Edit(root => Move(root, id, input)); break;
                case "BuyInventoryStorageSlots": output = world.Edit(BuySlots); break;
                default: return false;
            }
            if (output == null) reply = World.Fault(-1, method + ": no item " + id + " or slot to act on");
            else
            {
                world.Edit(root => { World.Revise(root, request); return 0; });
                reply = GameMethods.UserReply(request, method == "RemoveInventoryItem" || method.StartsWith("MoveInventoryItem") ? null : output);
            }
            return true;
        }

        /// <summary>The stored items whose powder or upgrade finish time has passed: gone with their dust, or a level up.</summary>
        private static int Finish(JsonObject root)
        {
            var inventory = Inventory(root);
            var items = inventory["r"] as JsonObject;
            if (items == null) return 0;
            foreach (var pair in items.ToList())
            {
                var construction = pair.Value["c"] as JsonObject;
                if (construction == null || construction["f"] == null || !World.Passed(construction["f"])) continue;
                var level = (int)construction["l"];
                if (construction["d"] != null && (bool)construction["d"])
                {
                    var levels = Type(root, (int)pair.Value["t"])["ri"]["li"].AsArray();
                    items.Remove(pair.Key);
                    inventory["d"] = World.Num(Dust(inventory) + World.Number(levels[level]["sb"]));
                    continue;
                }
                construction["l"] = level + 1;
                construction.Remove("s");
                construction.Remove("f");
            }
            return 0;
        }

        private static JsonNode Powder(JsonObject root, World world, string id)
        {
            var item = Inventory(root)["r"][id];
            if (item == null) return null;
            var construction = item["c"].AsObject();
            var now = DateTime.UtcNow;
            var levelInfo = world.LevelInfo((int)item["t"], (int)construction["l"] + 1);
            construction["s"] = World.Time(now);
            construction["f"] = World.Time(now.AddSeconds(World.Number(levelInfo["d"])));
            construction["d"] = true;
            return new JsonObject { ["t"] = construction["f"].DeepClone(), ["d"] = World.Num(Dust(Inventory(root))) };
        }

        private static JsonNode Upgrade(JsonObject root, World world, string id)
        {
            var item = Inventory(root)["r"][id];
            if (item == null) return null;
            var construction = item["c"].AsObject();
            var level = (int)construction["l"];
            var price = World.Number(world.LevelInfo((int)item["t"], level + 2)["u"]);
            var now = DateTime.UtcNow;
            Inventory(root)["d"] = World.Num(Dust(Inventory(root)) - price);
            construction["s"] = World.Time(now);
            construction["f"] = World.Time(now.AddSeconds(World.Number(world.LevelInfo((int)item["t"], level + 1)["c"])));
            construction["d"] = false;
            return new JsonObject { ["d"] = World.Num(price), ["t"] = construction["f"].DeepClone() };
        }

        private static JsonNode Unseal(JsonObject root, string id)
        {
            var inventory = Inventory(root);
            var item = inventory["r"][id];
            var sealedData = inventory["s"]?[id];
            if (item == null || sealedData == null) return null;
            var rareness = (int)sealedData["r"];
            var type = root["staticData"]["sot"].AsArray().First(t => t["ri"] != null && (int)t["ri"]["r"] == rareness);
            var info = type["ri"];
            var key = root["staticData"]["bk"]["i"].AsArray().FirstOrDefault(k => k["e"] != null && (int)k["e"]["r"] == rareness
                && info["rs"] != null && (int)k["e"]["t"] == (int)info["rs"]);
            var bought = root["user"]["g"]["bm"]?["by"] as JsonArray;
            var used = key == null || bought == null ? null : bought.FirstOrDefault(b => (int)b["i"] == (int)key["i"]);
            if (used != null) bought.Remove(used);
            item["t"] = type["i"].DeepClone();
            item["v"]["e"] = false;
            item["v"]["a"] = info["ma"] == null ? 0 : info["ma"].DeepClone();
            item["v"]["d"] = info["md"] == null ? 0 : info["md"].DeepClone();
            inventory["s"].AsObject().Remove(id);
            return new JsonObject { ["i"] = item["t"].DeepClone(), ["a"] = item["v"]["a"].DeepClone(), ["d"] = item["v"]["d"].DeepClone() };
        }

        private static JsonNode Remove(JsonObject root, string id)
        {
            var inventory = Inventory(root);
            if (!inventory["r"].AsObject().Remove(id)) return null;
            (inventory["s"] as JsonObject)?.Remove(id);
            return new JsonObject();
        }

        private static JsonNode Move(JsonObject root, string id, JsonObject input)
        {
            var item = Inventory(root)["r"][id];
            if (item == null) return null;
            item["v"]["s"] = input["s"].DeepClone();
            return new JsonObject();
        }

        private static JsonNode BuySlots(JsonObject root)
        {
            var inventory = Inventory(root);
            var count = (int)World.Setting(root, "inventory_purchase_storage_slot_count:");
            var last = inventory["l"] == null ? 0 : (int)inventory["l"];
            var price = new JsonObject();
            for (var slotId = last + 1; slotId <= last + count; slotId++)
            {
                var slot = inventory["a"][slotId.ToString()];
                var staticSlot = root["staticData"]["id"]["is"].AsArray().FirstOrDefault(s => (int)s["i"] == slotId);
                if (slot == null || !(bool)slot["u"] || staticSlot == null) return null;
                World.AddResources(price, staticSlot["p"], 1);
            }
            for (var slotId = last + 1; slotId <= last + count; slotId++) inventory["a"][slotId.ToString()]["u"] = false;
            inventory["l"] = last + count;
            World.AddResources(root["user"]["g"]["a"]["r"], price, -1);
            return new JsonObject { ["p"] = price };
        }

        private static JsonObject Inventory(JsonObject root)
        {
            return root["user"]["g"]["vn"].AsObject();
        }

        private static double Dust(JsonObject inventory)
        {
            return inventory["d"] == null ? 0 : World.Number(inventory["d"]);
        }

        private static JsonNode Type(JsonObject root, int typeId)
        {
            return root["staticData"]["sot"].AsArray().First(t => (int)t["i"] == typeId);
        }
    }
}
