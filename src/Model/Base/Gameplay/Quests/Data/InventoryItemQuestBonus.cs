/*
 * Serialised description of an item given as a quest bonus: tier, rareness, group and whether the
 * item is sealed.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class InventoryItemQuestBonus 
	{
        [JsonAttribute("t")]
        public InventoryItemTier Tier;

        [JsonAttribute("r")]
        public InventoryItemRareness Rareness;

        [JsonAttribute("g")]
        public InventoryItemGroup Group;

        [JsonAttribute("s")]
        public bool IsSealed;
    }
}
