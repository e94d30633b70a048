/*
 * JSON payload for an inventory item: the required technology id, a rareness and a count, the same
 * shape as InventoryKeyData.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class InventoryItemData
    {
        [JsonAttribute("t")]
        public int RequiredTechnology;

        [JsonAttribute("r")]
        public InventoryItemRareness Rareness;

        [JsonAttribute("c")]
        public int Count;
    }
}
