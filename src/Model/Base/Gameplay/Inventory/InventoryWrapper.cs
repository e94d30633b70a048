/*
 * Adds write access to the read-only inventory view of one user, changing the Inventory data held
 * by the base class in place. The methods that add items, slots or dust first call TryInitialize,
 * which creates an empty inventory when HasData is false. The plain counter setters instead ignore
 * the write when HasData is false. Both ways of adding an item give it the next sequential id,
 * update the total and daily given counters, and store it under that id. For a sealed item they
 * can clear its type and base bonuses and keep the rareness and troops groups in a separate
 * dictionary under the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.Model.Base.Gameplay.Inventory
{
    public class InventoryWrapper : InventoryWrapperReadOnly
    {
        public InventoryWrapper(User user) : base(user)
        {
        }

        #region Inventory

        public new int LastUnlockedSlotId
        {
            get { return base.LastUnlockedSlotId; }
            set
            {
                // Creates the inventory first if it is missing, so this write is never dropped,
                // unlike the counter setters below.
                TryInitialize();
                Inventory.LastUnlockedSlotId = value;
            }
        }

        public new int InventoryItemsCountToday
        {
            get { return base.InventoryItemsCountToday; }
            set
            {
                // Does not create inventory data: a value assigned before any data exists is
                // ignored.
                if(!HasData) return;
                Inventory.GivenItemCountToday = value;
            }
        }

        public new int InventoryItemsCount
        {
            get { return base.InventoryItemsCount; }
            set
            {
                if(!HasData) return;
                Inventory.GivenItemCount = value;
            }
        }

        public new long NextInventoryItemId
        {
            get { return base.NextInventoryItemId; }
            set
            {
                if(!HasData) return;
                Inventory.NextInventoryItemId = value;
            }
        }

        public new DateTime LastGivenItemTime
        {
            get { return base.LastGivenItemTime; }
            set
            {
                if(!HasData) return;
                Inventory.LastGivenItemTime = value;
            }
        }

        /// <summary>
        /// Returns true only if the item was removed and, when asked, its sealed data was removed
        /// too. If the item was missing, &amp;&amp; short-circuits and the sealed entry is left
        /// untouched. When there is no sealed dictionary, only the item removal counts.
        /// </summary>
        public bool TryRemoveInventoryItem(long id, bool removeSealedInfo = false)
        {
            TryInitialize();
            var result = Inventory.InventoryItemsById.Remove(id);

            if (removeSealedInfo && Inventory.SealedItemDataById != null)
                result = result && Inventory.SealedItemDataById.Remove(id);

            return result;
        }

        /// <summary>
        /// Puts back an object under its own Id without touching counters or sealed data. It
        /// returns false and changes nothing if that id is already taken.
        /// </summary>
        public bool TryUndoInventoryItemRemove(SceneObject item)
        {
            TryInitialize();

            if (Inventory.InventoryItemsById.ContainsKey(item.Id)) return false;

            Inventory.InventoryItemsById.Add(item.Id, item);
            return true;
        }

        /// <summary>
        /// Builds a chest for the account level in the given slot and hides it at once. Example:
        /// with NextInventoryItemId 41, it stores sealed data and the item under 41, sets the next
        /// id to 42 and returns 41.
        /// </summary>
        public long GiveInventoryChestItem(int tier, InventoryItemRareness rareness, int freeSlotId)
        {
            var time = GameData.NormalizationTime;
            var level = GameData.Account.Level;

            var item = SceneObjectFactory.MakeInventoryChestItem(level, freeSlotId, time, true);

            TryInitialize();

            // Throws if tier is not a key of the table. ToList gives the sealed data its own list.
            var troops = StaticData.Current.InventoryData.AffectedTroopsGroupIdsByTier[tier].ToList();

            // The created inventory starts without this dictionary, so it is made on first need.
            var sealedInventoryItems = Inventory.SealedItemDataById ??
                                      (Inventory.SealedItemDataById = new Dictionary<long, SealedInventoryItemData>());

            // Dictionary.Add throws on an existing key, so sealed entries must stay in step with
            // NextInventoryItemId.
            sealedInventoryItems.Add(Inventory.NextInventoryItemId, new SealedInventoryItemData(rareness, troops));
            item.TypeId = 0;
            item.InventoryItemInfo.BaseAttackBonus = 0;
            item.InventoryItemInfo.BaseDefenseBonus = 0;

            item.Id = Inventory.NextInventoryItemId;
            var updatedGivenAt = GameData.NormalizationTime;
            // Example: last item given on day D at 23:50 and now D+1 00:10. The dates differ, so
            // the daily count resets to 0 and then becomes 1.
            if (Inventory.LastGivenItemTime.Date != GameData.NormalizationTime.Date)
                Inventory.GivenItemCountToday = 0;

            Inventory.LastGivenItemTime = updatedGivenAt;
            Inventory.GivenItemCount++;
            Inventory.GivenItemCountToday++;

            // The id counter moves on only after the item is stored under its current value, which
            // keeps ids sequential.
            Inventory.InventoryItemsById.Add(Inventory.NextInventoryItemId, item);
            Inventory.NextInventoryItemId++;

            return item.Id;
        }

        /// <summary>
        /// Overwrites item.Id with the next inventory id and stores the object itself. An unsealed
        /// item, or a sealed one with hideSensitiveData false, keeps its type and bonuses.
        /// </summary>
        public long AddInventoryItem(SceneObject item, bool hideSensitiveData = true)
        {
            TryInitialize();

            if (item.InventoryItemInfo.Sealed)
            {
                if (hideSensitiveData)
                {
                    var sealedInventoryItems = Inventory.SealedItemDataById ??
                                               (Inventory.SealedItemDataById = new Dictionary<long, SealedInventoryItemData>());


                    // Rareness and troops groups are read through item.Type before the type id is
                    // cleared.
                    sealedInventoryItems.Add(Inventory.NextInventoryItemId,
                                              new SealedInventoryItemData(item.Type.InventoryItemInfo.Rareness,
                                                                          item.Type.InventoryItemInfo.AffectedTroopsGroups));

                    item.TypeId = 0;
                    item.InventoryItemInfo.BaseAttackBonus = 0;
                    item.InventoryItemInfo.BaseDefenseBonus = 0;
                }
            }

            item.Id = Inventory.NextInventoryItemId;
            var updatedGivenAt = GameData.NormalizationTime;
            if (Inventory.LastGivenItemTime.Date != GameData.NormalizationTime.Date)
                Inventory.GivenItemCountToday = 0;

            Inventory.LastGivenItemTime = updatedGivenAt;
            Inventory.GivenItemCount++;
            Inventory.GivenItemCountToday++;

            Inventory.InventoryItemsById.Add(Inventory.NextInventoryItemId, item);
            Inventory.NextInventoryItemId++;

            return item.Id;
        }

        /// <summary>
        /// Add throws on a duplicate slot id. Only an unlocked slot moves LastUnlockedSlotId, so
        /// the last unlocked slot added wins.
        /// </summary>
        public void AddSlot(UserInventorySlot slot)
        {
            TryInitialize();
            Inventory.InventorySlotsById.Add(slot.Id, slot);
            if (!slot.Locked)
                Inventory.LastUnlockedSlotId = slot.Id;
        }

        public new double DustAmount
        {
            get { return base.DustAmount; }
            set
            {
                TryInitialize();
                Inventory.DustAmount = value;
            }
        }

        /// <summary>
        /// Creates the inventory if needed and adds the amount as given.
        /// </summary>
        public void AddDust(double amount)
        {
            TryInitialize();
            Inventory.DustAmount += amount;
        }

        public void SubtractDust(double amount)
        {
            TryInitialize();
            Inventory.DustAmount -= amount;
        }

        /// <summary>
        /// Returns true only when it created data, and no caller here uses the result. The new
        /// inventory has item and slot dictionaries but no sealed dictionary.
        /// </summary>
        private bool TryInitialize()
        {
            if (HasData) return false;

            Inventory = new UserInventoryData
            {
                InventoryItemsById = new Dictionary<long, SceneObject>(),
                InventorySlotsById = new Dictionary<int, UserInventorySlot>()
            };

            return true;
        }

        /// <summary>
        /// The items of a black market item type in the given chests data: its sealed items are
        /// chests, the others inventory items, and it holds nothing of any other type.
        /// </summary>
        public static int GetInventoryItemCount(BlackMarketItemTypeId typeId, UserInventoryData chestsData)
        {
            // Example: for InventoryChestItems it counts sealed items, for InventoryItems the
            // unsealed ones, and for any other type id it returns 0.
            return chestsData.InventoryItemsById.Values.Count(i => (i.InventoryItemInfo.Sealed ? BlackMarketItemTypeId.InventoryChestItems : BlackMarketItemTypeId.InventoryItems) == typeId);
        }

        #endregion
    }
}
