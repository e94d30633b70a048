/*
 * Completes an inventory item's upgrade or destruction. The base step raises the level first, and
 * the level data for that new level sets how much dust a destroyed item yields. The user is
 * notified of either outcome before the inventory-changed event is queued.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventInventoryItemFinished : NEventConstruction
    {
        private readonly SceneObject _inventoryItem;

        public NEventInventoryItemFinished(SceneObject obj, DateTime finishTime) : base(obj, finishTime)
        {
            _inventoryItem = obj;
        }

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            base.PostProcess(user, fromTime);

            if (_inventoryItem == null || user.Inventory == null || _inventoryItem.ConstructionInfo == null
                || _inventoryItem.Type == null || _inventoryItem.Type.InventoryItemInfo == null
                || _inventoryItem.Type.InventoryItemInfo.LevelInfos == null)
                return;

            var levelInfos = _inventoryItem.Type.InventoryItemInfo.LevelInfos;
            // Level was already incremented by the base call, so level 1 maps to index 0. An index
            // past the table ends processing with no notification and no change event.
            var levelIndex = _inventoryItem.ConstructionInfo.Level - 1;
            if (levelIndex >= levelInfos.Length)
                return;
            var levelInfo = levelInfos[levelIndex];

            if (_inventoryItem.ConstructionInfo.IsDestruction)
            {
                // Dust is granted only if the item was actually removed, but the destroyed
                // notification is sent either way.
                if (user.Inventory.TryRemoveInventoryItem(_inventoryItem.Id))
                    user.Inventory.AddDust(levelInfo.PowderDustAmount);

                user.Notifications.InventoryDestroyed(_inventoryItem);
            }
            else
            {
                user.Notifications.InventoryUpgraded(_inventoryItem);
            }
            user.Inventory.OnInventoryChanged.Enqueue();
        }
    }
}
