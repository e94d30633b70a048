/*
 * Equipment groups for inventory items, from Sword at 0 through the implicit values to Ring at 6.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum InventoryItemGroup

    {

        Sword = 0,


        Helmet,



        Shield,


        ChestArmor,


        Gloves,


        Boots,


        Ring

    }

}
