/*
 * Holds inventory static data read from JSON: slot definitions, item power infos and a fixed group
 * table. Cache must run before GetSlot, the group-and-rareness lookup or GetInventoryItem(long)
 * can give results. Cache indexes the slots by id and collects the active slot ids. It then
 * rebuilds InventoryItemById from every scene object type in StaticData.Current that has
 * InventoryItemInfo, so whatever came in under "ii" is replaced. GetSlots scans the raw slot list
 * and works without Cache.
 */
using Json;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticInventoryData
    {
        [JsonAttribute("is")] public List<InventorySlotInfo> InventorySlots;
        [JsonAttribute("ii")] public Dictionary<long, SceneObjectType> InventoryItemById;
        /// <summary>
        /// The powers of inventory items by id.
        /// </summary>
        [JsonAttribute("ip")] public Dictionary<int, InventoryItemPowerInfo> PowerInfos;

        [JsonSkipAttribute] public List<int> ActiveInventorySlotsIds;

        /// <summary>
        /// Not read from JSON. Each list is the previous key's list plus one more id, so a larger
        /// key always covers every id of the smaller keys.
        /// </summary>
        [JsonSkipAttribute] public Dictionary<int, List<int>> AffectedTroopsGroupIdsByTier = new Dictionary<int, List<int>>
            {
                {1058, new List<int> {0}},
                {1062, new List<int> {0, 4}},
                {1065, new List<int> {0, 4, 2}},
                {1070, new List<int> {0, 4, 2, 6}},
            };

        /// <summary>
        /// Items grouped first by group and then by rareness. Each list keeps the order of
        /// StaticData.Current.SceneObjectTypes, and GetInventoryItem relies on that order when it
        /// picks the first match.
        /// </summary>
        private Dictionary<InventoryItemGroup, Dictionary<InventoryItemRareness, List<SceneObjectType>>> _itemTypeByGroupAndRareness;
        private Dictionary<long, InventorySlotInfo> _slotById;

        public void Cache()
        {
            _slotById = new Dictionary<long, InventorySlotInfo>();
            // Any dictionary deserialized under "ii" is dropped here. Dictionary.Add throws
            // ArgumentException if two scene object types share an Id.
            InventoryItemById = new Dictionary<long, SceneObjectType>();
            _itemTypeByGroupAndRareness = new Dictionary<InventoryItemGroup, Dictionary<InventoryItemRareness, List<SceneObjectType>>>();
            ActiveInventorySlotsIds = new List<int>();

            // InventorySlots must be non-null here, since foreach over null throws. Add below also
            // throws on a duplicate slot Id.
            foreach (var slotInfo in InventorySlots)
            {
                _slotById.Add(slotInfo.Id, slotInfo);
                if (slotInfo.IsActive())
                {
                    ActiveInventorySlotsIds.Add(slotInfo.Id);
                }
            }

            foreach (var sot in from sot in StaticData.Current.SceneObjectTypes where sot.InventoryItemInfo != null select sot)
            {
                InventoryItemById.Add(sot.Id, sot);

                var group = sot.InventoryItemInfo.Group;
                var rareness = sot.InventoryItemInfo.Rareness;

                // Creates the group entry, then the rareness list for that group, or appends to
                // the existing list.
                if (!_itemTypeByGroupAndRareness.ContainsKey(group))
                {
                    _itemTypeByGroupAndRareness.Add(group, new Dictionary<InventoryItemRareness, List<SceneObjectType>> {{rareness, new List<SceneObjectType> {sot}}});
                }
                else if (!_itemTypeByGroupAndRareness[group].ContainsKey(rareness))
                {
                    _itemTypeByGroupAndRareness[group].Add(rareness, new List<SceneObjectType> {sot});
                }
                else
                {
                    _itemTypeByGroupAndRareness[group][rareness].Add(sot);
                }
            }
        }

        public InventorySlotInfo GetSlot(long id)
        {
            // Returns null for an unknown id. Cache must have run first, or _slotById is still
            // null.
            return _slotById.ContainsKey(id) ? _slotById[id] : null;
        }

        public List<InventorySlotInfo> GetSlots(InventorySlotKind kind)
        {
            var list = new List<InventorySlotInfo>();
            if (InventorySlots == null)
            {
                return list;
            }

            foreach (var slot in InventorySlots)
            {
                if (slot.Kind == kind)
                {
                    list.Add(slot);
                }
            }

            return list;
        }

        public SceneObjectType GetInventoryItem(InventoryItemGroup group, InventoryItemRareness rareness, int tier)
        {
            // Before Cache has run, this returns null instead of throwing.
            if (_itemTypeByGroupAndRareness == null)
            {
                return null;
            }
            if (_itemTypeByGroupAndRareness.TryGetValue(group, out var dict))
            {
                if (dict.TryGetValue(rareness, out var itemList))
                {
                    // Takes the first item in list order whose RequiredTier equals tier. Items
                    // without a RequiredTier never match. For example, with items of RequiredTier
                    // null, 3 and 3, asking for tier 3 returns the second item.
                    var item = itemList.FirstOrDefault(i => i.InventoryItemInfo.RequiredTier == tier && i.InventoryItemInfo.RequiredTier.HasValue);

                    return item;
                }
            }

            return null;
        }

        public SceneObjectType GetInventoryItem(long id)
        {
            return InventoryItemById.ContainsKey(id) ? InventoryItemById[id] : null;
        }
    }
}
