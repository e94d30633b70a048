/*
 * Shows a black market inventory key with its amount and name and hides the storage use button. It
 * also sets a race value and a chest type, both derived from the key's required technology. Its
 * rarity is published as a number and as localized text.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.BlackMarket;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Misc
{
    public class BlackMarketInventoryKeyContext : BlackMarketItemBaseContext
    {
        public readonly IntProperty KeyRace = new IntProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty ChestType = new IntProperty();
        public readonly StringProperty Rarity = new StringProperty();

        protected override void Refresh(UserReadContext user)
        {
            StorageUseButtonVisibility.Set(false);
            SetAmount(Count);
            Name.Set(BaseItem.Name.Value);

            // The helper's type id becomes KeyRace, and the next integer becomes ChestType. For
            // example, val 3 gives KeyRace 3 and ChestType 4.
            int val = BlackMarketItemHelper.GetInventoryItemTypeId((TechnologyTypeId)BaseItem.InventoryKeyData.RequiredTechnology, false);

            KeyRace.Set(val);
            ChestType.Set(++val);
            KeyRarity.Set((int)BaseItem.InventoryKeyData.Rareness);

            // A rareness outside these four cases leaves Rarity holding the text from an earlier
            // refresh.
            switch (BaseItem.InventoryKeyData.Rareness)
            {
                case InventoryItemRareness.Common:
                    Rarity.SetLocalizedValue("forms-formHero_inventoryControlDescription_Common");
                    break;
                case InventoryItemRareness.Uncommon:
                    Rarity.SetLocalizedValue("forms-formHero_inventoryControlDescription_Uncommon");
                    break;
                case InventoryItemRareness.Rare:
                    Rarity.SetLocalizedValue("forms-formHero_inventoryControlDescription_Rare");
                    break;
                case InventoryItemRareness.Epic:
                    Rarity.SetLocalizedValue("forms-formHero_inventoryControlDescription_Epic");
                    break;
            }
        }
    }
}
