/*
 * Slot kinds numbered 0 to 2. Storage is 1 here but 2 in ArtifactStorageId.
 */
namespace Assets.Model.Base.Gameplay.Inventory.Data

{
    public enum InventorySlotKind

    {

        Active = 0,

        Storage,

        TempStorage

    }

}
