/*
 * Four tiers with explicit values, the same numbers as four TechnologyTypeId members.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    public enum InventoryItemTier

    {





        Tier1 = 1058,



        Tier2 = 1062,



        Tier3 = 1065,



        Tier4 = 1070

    }

}
