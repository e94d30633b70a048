/*
 * The user's inventory state as read from JSON: items, slots, sealed item data, dust and counters
 * for given items. Update takes values from another instance. It merges items through
 * UpdatableUtils.UpdateAll with callbacks that raise the inventory change event, and it replaces
 * every other field directly. CalcHash folds the fields into one int with a multiply-by-397 and
 * XOR step.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Json;
using System;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Inventory.Data
{
	public class UserInventoryData : IUpdatable<UserInventoryData>
	{
		public UserInventoryData()
		{ }

		public void Update(UserEditContext user, UserInventoryData other)
		{
			// These are reference assignments, so after Update the slot and sealed-data
			// dictionaries are shared with the other instance.
			InventorySlotsById = other.InventorySlotsById;
			SealedItemDataById = other.SealedItemDataById;
			DustAmount = other.DustAmount;
			NextInventoryItemId = other.NextInventoryItemId;
			LastUnlockedSlotId = other.LastUnlockedSlotId;
			GivenItemCount = other.GivenItemCount;
			GivenItemCountToday = other.GivenItemCountToday;
			LastGivenItemTime = other.LastGivenItemTime;
			// Items are merged rather than replaced, and both callbacks queue OnInventoryChanged.
			UpdatableUtils.UpdateAll(user, ref InventoryItemsById, other.InventoryItemsById,
				(u, i) => u.Inventory.OnInventoryChanged.Enqueue(),
				(u, i) => u.Inventory.OnInventoryChanged.Enqueue());		}
		
		public int CalcHash()
		{
			int hash = LastUnlockedSlotId;
			// unchecked lets the repeated multiplication wrap instead of overflowing.
			unchecked
			{
				hash = (hash * 397) ^ DustAmount.GetHashCode();
				hash = (hash * 397) ^ NextInventoryItemId.GetHashCode();
				hash = (hash * 397) ^ GivenItemCount.GetHashCode();
				hash = (hash * 397) ^ GivenItemCountToday.GetHashCode();
				hash = (hash * 397) ^ LastGivenItemTime.GetHashCode();
				// Dictionary does not override GetHashCode, so these two fields add reference
				// identity rather than content to the hash.
				hash = (hash * 397) ^ (InventorySlotsById != null ? InventorySlotsById.GetHashCode() : 0);
				hash = (hash * 397) ^ (SealedItemDataById != null ? SealedItemDataById.GetHashCode() : 0);
				// Items are hashed by content, each through its own CalcHash.
				hash = (hash * 397) ^ (InventoryItemsById != null ? UpdatableUtils.CalcHash(InventoryItemsById, i => i.Value.CalcHash()) : 0);
			}
			return hash;
		}

		#region Json
		[Json("r")]
		public Dictionary<long, SceneObject> InventoryItemsById;

		[Json("a")]
		public Dictionary<int, UserInventorySlot> InventorySlotsById;
		
		[Json("s")]
		public Dictionary<long, SealedInventoryItemData> SealedItemDataById;

		[Json("d")]
		public double DustAmount;

		[Json("n")]
		public long NextInventoryItemId;

		[Json("l")]
		public int LastUnlockedSlotId;
		
		[Json("c")]
		public int GivenItemCount;

		[Json("g")]
		public int GivenItemCountToday;

		[Json("t")]
		public DateTime LastGivenItemTime;
		#endregion
	}
}
