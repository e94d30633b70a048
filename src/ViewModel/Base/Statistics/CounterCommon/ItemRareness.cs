using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.ViewModel.Base.Statistics.CounterCommon
{
    /// <summary>
    /// Rareness values beside the item rarenesses: Unknown is the value no item carries.
    /// </summary>
    public static class ItemRareness
    {
        public const InventoryItemRareness Unknown = (InventoryItemRareness) (-1);
    }
}
