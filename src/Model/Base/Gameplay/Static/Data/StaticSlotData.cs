/*
 * Slot layout data. The slot list and sizes keyed by int come from JSON. Cache builds an id index
 * that GetSlot reads, so Cache must run first.
 */
using Json;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticSlotData
    {
        [JsonAttribute("s")] public List<SlotInfo> Slots;
        [JsonAttribute("z")] public Dictionary<int, SlotSize> SlotSizes;

        /// <summary>
        /// Private and skipped by the serializer, so Cache is its only source.
        /// </summary>
        [JsonSkipAttribute] private Dictionary<int, SlotInfo> _slotById;

        public void Cache()
        {
            _slotById = new Dictionary<int, SlotInfo>();
            foreach (var slotInfo in Slots)
            {
                // Dictionary.Add throws ArgumentException if two slots share an Id.
                _slotById.Add(slotInfo.Id, slotInfo);
            }
        }

        public SlotInfo GetSlot(int slotId)
        {
            // The indexer throws KeyNotFoundException for an unknown id, unlike the inventory
            // lookups that return null.
            return _slotById[slotId];
        }
    }

    public class SlotSize
    {
        [JsonAttribute("w")] public int Width;
        [JsonAttribute("h")] public int Height;

        /// <summary>
        /// Stores width and height exactly as given, with no range checks.
        /// </summary>
        public SlotSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class SlotInfo
    {
        [JsonAttribute("x")] public int X;
        [JsonAttribute("y")] public int Y;
        [JsonAttribute("i")] public int Id;
        [JsonAttribute("k")] public SlotKindId KindId;
        [JsonAttribute("m")] public bool IsMirrored;
        [JsonAttribute("h")] public bool IsHidden;
    }

    public class SlotExtensionPrice
    {
        [JsonAttribute("f")] public int Friends;
        [JsonAttribute("g")] public Resources Resources;
    }
}
