/*
 * Item rareness grades, from Common at 0 to Epic at 3.
 */
namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info

{
    public enum InventoryItemRareness

    {

        Common = 0,


        Uncommon,


        Rare,


        Epic

    }

}
