/*
 * Turns the earliest finished inventory construction into a normalization event at or before a
 * given time. GetNextEvent checks that the inventory feature is on and the inventory has data,
 * then searches for a finished upgrade and, only if none is found, a finished destruction. Both
 * searches share the same time parameter by reference, which moves back to the chosen item's
 * finish time.
 */
using System;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Gameplay.Inventory
{
    public class InventoryNormalizable: INormalizable
    {
        /// <summary>
        /// Holds no state, so one shared instance serves every caller.
        /// </summary>
        public static readonly InventoryNormalizable Instance = new InventoryNormalizable();

        /// <summary>
        /// Returns null when nothing has finished by time.
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var settings = AppModel.Settings.Features.Inventory;
            var enabled = settings != null && settings.Enabled;
            if (!user.Inventory.HasData || !enabled)
            {
                return null;
            }

            // Upgrades take priority over destructions even if a destruction finished earlier.
            var item = GetNextUpgradedInventoryItem(user, ref time);
            if (item != null)
            {
                return new NEventInventoryItemFinished(item, time);
            }

            // A failed upgrade search leaves time unchanged, so this search uses the caller's
            // original bound.
            var powderedItem = GetNextPowderedInventoryItem(user, ref time);
            return powderedItem == null
                ? null
                : new NEventInventoryItemFinished(powderedItem, time);
        }

        /// <summary>
        /// Finds the non-destruction item with the earliest finish time not after time; on a tie
        /// the later item in the list wins.
        /// </summary>
        private SceneObject GetNextUpgradedInventoryItem(UserEditContext user, ref DateTime time)
        {
            SceneObject item = null;
            foreach (var inventoryItem in user.Inventory.Items)
            {
                if (inventoryItem.ConstructionInfo == null)
                {
                    continue;
                }

                var constructionFinishTime = inventoryItem.ConstructionInfo.ConstructionFinishTime;
                if (constructionFinishTime == null
                    || inventoryItem.ConstructionInfo.IsDestruction
                    || (constructionFinishTime.HasValue && constructionFinishTime.Value > time))
                {
                    continue;
                }

                item = inventoryItem;
                // Lowering the bound makes later items qualify only if they finish no later, so
                // with time 10 and finishes 5 then 3, the result is the item at 3.
                time = constructionFinishTime.Value;
            }

            return item;
        }

        /// <summary>
        /// Mirrors the upgrade search but accepts only destructions.
        /// </summary>
        private SceneObject GetNextPowderedInventoryItem(UserEditContext user, ref DateTime time)
        {
            SceneObject item = null;
            foreach (var inventoryItem in user.Inventory.Items)
            {
                if (inventoryItem.ConstructionInfo == null)
                {
                    continue;
                }

                var constructionFinishTime = inventoryItem.ConstructionInfo.ConstructionFinishTime;
                if (constructionFinishTime == null
                    || !inventoryItem.ConstructionInfo.IsDestruction
                    || (constructionFinishTime.HasValue && constructionFinishTime.Value > time))
                {
                    continue;
                }

                item = inventoryItem;
                time = constructionFinishTime.Value;
            }

            return item;
        }
    }
}
