using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// Inventory item reward carried by a message. Tier is null when the item has none; for a
    /// chest it holds a technology id.
    /// </summary>
    public class MessageInventoryItemData
    {
        [JsonAttribute("i")]
        public int TypeId;

        [JsonAttribute("r")]
        public InventoryItemRareness Rareness;

        [JsonAttribute("t")]
        public int? Tier;
    }
}
