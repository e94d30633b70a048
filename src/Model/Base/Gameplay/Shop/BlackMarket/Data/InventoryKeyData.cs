/*
 * JSON payload for an inventory key, with the same three fields as InventoryItemData: required
 * technology, rareness and count. DeliverInventoryItemRequiredTechnologyId returns
 * RequiredTechnology unchanged. On a complex BlackMarketItem that also carries InventoryItemData,
 * it makes the item an inventory chest.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class InventoryKeyData
    {
        [JsonAttribute("t")]
        public int RequiredTechnology;

        [JsonAttribute("r")]
        public InventoryItemRareness Rareness;

        [JsonAttribute("c")]
        public int Count;

        /// <summary>
        /// The technology that the inventory item this key delivers requires.
        /// </summary>
        public int DeliverInventoryItemRequiredTechnologyId { get { return RequiredTechnology; } }
    }
}
