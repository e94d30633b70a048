/*
 * Gives a read-only view of one user's inventory data: counters, item and slot lookups, free-slot
 * searches, the price of locked slots, and attack and defense bonuses from equipped items. The
 * constructor stores the result of MustBeUpdatable on the user's game data, and every instance
 * member reads the inventory through it. Static overloads take a UserInventoryData directly, so
 * the same lookups can run on an inventory other than this user's. A slot's kind comes from
 * StaticData.Current.InventoryData by slot id, and an item occupies a slot when its
 * InventoryItemInfo.SlotId equals that id. The bonus getters chain through GetPowerBonus,
 * GetSlotByInventoryItemId and GetInventoryItemPowerBonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Dependencies.Utility;

namespace Assets.Model.Base.Gameplay.Inventory
{
	public abstract class InventoryWrapperReadOnly
	{
		/// <summary>
		/// Shared by every instance member; Inventory reads InventoryData from it on each access,
		/// so a replaced inventory is seen at once.
		/// </summary>
		protected UserGameData GameData;

		/// <summary>
		/// Exposed for listeners; nothing in this class raises it.
		/// </summary>
		public UserEvent OnInventoryChanged = new UserEvent("InventoryWrapper.OnChanged");

		protected InventoryWrapperReadOnly (User user) {
			GameData = user.GameData.MustBeUpdatable ();
		}

		// If you can work with user data directly, operate on this, else define wrapper methods here
		protected UserInventoryData Inventory {
			// Can be null, which is what HasData tests; the counter properties below fall back to
			// defaults in that case.
			get { return GameData.InventoryData; }
			set { GameData.InventoryData = value; }
		}

		// Access properties only through this
		public bool HasData { get { return Inventory != null; } }

		public int LastUnlockedSlotId {
			get { return !HasData ? 0 : Inventory.LastUnlockedSlotId; }
		}

		public double DustAmount {
			get { return !HasData ? 0 : Inventory.DustAmount; }
		}

		public int InventoryItemsCountToday {
			get { return !HasData ? 0 : Inventory.GivenItemCountToday; }
		}

		public int InventoryItemsCount {
			get { return !HasData ? 0 : Inventory.GivenItemCount; }
		}

		public long NextInventoryItemId {
			get { return !HasData ? 0 : Inventory.NextInventoryItemId; }
		}

		public DateTime LastGivenItemTime
		{
			get { return !HasData ? DateTime.MinValue : Inventory.LastGivenItemTime; }
		}

		/// <summary>
		/// Null rather than empty when there is no data, so callers must check before enumerating;
		/// otherwise the dictionary's live value collection is returned.
		/// </summary>
		public IEnumerable<SceneObject> Items {
			get { return !HasData ? null : Inventory.InventoryItemsById.Values; }
		}

		public SealedInventoryItemData GetSealedDataById (long id) {
			return GetSealedDataById (id, Inventory);
		}

		public SealedInventoryItemData GetSealedDataById (long id, UserInventoryData inventoryData) {
			// A missing id gives null instead of a KeyNotFoundException.
			return !inventoryData.SealedItemDataById.ContainsKey(id) ? null : inventoryData.SealedItemDataById[id];
		}

		/// <summary>
		/// Walks user slots in dictionary order and returns the first one that is not excluded, not
		/// locked, of static kind Storage and not occupied by any item; a null exclusion list
		/// excludes nothing.
		/// </summary>
		public UserInventorySlot GetNextUnlockedStorageSlotExcept(List<int> exceptSlotsIds) {
			foreach (var slot in Inventory.InventorySlotsById) {
				if (exceptSlotsIds!=null  && exceptSlotsIds.Contains(slot.Key))
					continue;

				//if slot locked then we can't use it.
				if (slot.Value.Locked)
					continue;

				var staticSlot = StaticData.Current.InventoryData.GetSlot(slot.Value.Id);
				if (staticSlot == null || staticSlot.Kind != InventorySlotKind.Storage)
					continue;

				if (IsSlotFree(slot.Key))
					return slot.Value;
			}
			return null;
		}

		public SceneObject GetInventoryItem (long id) {
			return GetInventoryItem (id, Inventory);
		}

		/// <summary>
		/// Returns null both when inventoryData is null and when the id is absent, since
		/// TryGetValue leaves item null on a miss.
		/// </summary>
		public static SceneObject GetInventoryItem (long id, UserInventoryData inventoryData) {
			if (inventoryData == null) return null;
			SceneObject item;
			inventoryData.InventoryItemsById.TryGetValue (id, out item);
			return item;
		}

		public SceneObject UpgradingInventoryItem {
			get {
				return GetUpgradingInventoryItem ();
			}
		}

		public SceneObject PowderingInventoryItem {
			get {
				return GetPowderingInventoryItem ();
			}
		}

		/// <summary>
		/// Returns the first item in dictionary order whose construction is in progress and is not
		/// a destruction; the next method differs only in requiring IsDestruction.
		/// </summary>
		public SceneObject GetUpgradingInventoryItem () {
			foreach (var pair in Inventory.InventoryItemsById) {
				var so = pair.Value;
				if (so == null) {
					continue;
				}
				if (so.ConstructionInfo != null && so.ConstructionInfo.IsInProgress && !so.ConstructionInfo.IsDestruction) {
					return so;
				}
			}
			return null;
		}

		public SceneObject GetPowderingInventoryItem () {
			foreach (var pair in Inventory.InventoryItemsById) {
				var so = pair.Value;
				if (so == null) {
					continue;
				}
				if (so.ConstructionInfo != null && so.ConstructionInfo.IsInProgress && so.ConstructionInfo.IsDestruction) {
					return so;
				}
			}
			return null;
		}

		public SceneObject GetInventoryItemBySlotId (int slotId) {
			return GetInventoryItemBySlotId (slotId, Inventory);
		}

		public SceneObject GetInventoryItemBySlotId (int slotId, UserInventoryData inventoryData) {
			if (inventoryData == null) return null;
			// When nothing matches, FirstOrDefault yields a default pair whose Value is null, so
			// the method returns null. Items in a TempStorage slot that have expired are treated
			// as absent.
			return inventoryData.InventoryItemsById.FirstOrDefault(kvp => 
								kvp.Value.InventoryItemInfo.SlotId == slotId && 
								kvp.Value.InventoryItemInfo.SlotId.HasValue && 
								!ItemExpired(kvp.Value, kvp.Value.InventoryItemInfo.SlotId.Value)).Value;
		}

		/// <summary>
		/// Only TempStorage items can expire. An item issued at 10:00 with a two-hour StorageTime
		/// and a NormalizationTime of 12:00 gives 0 seconds, so it counts as expired.
		/// </summary>
		private bool ItemExpired(SceneObject so, int slotId){
			var slotInfo = StaticData.Current.InventoryData.GetSlot(slotId);
			if (slotInfo.Kind != InventorySlotKind.TempStorage) return false;
			var timeToStore = AppModel.Settings.Features.Inventory.StorageTime;
			return (so.InventoryItemInfo.IssueTime.Add(timeToStore) - GameData.NormalizationTime).TotalSeconds <= 0;
		}

		public int GetTemporaryItemQuantity () {
			if (this.Inventory == null || Inventory.InventoryItemsById == null) {
				return 0;
			}
			// Counts only unexpired items sitting in TempStorage slots.
			int currentCount = Inventory.InventoryItemsById.Count (kvp => 
										kvp.Value.InventoryItemInfo.SlotId.HasValue && 
										StaticData.Current.InventoryData.GetSlot(kvp.Value.InventoryItemInfo.SlotId.Value).Kind == InventorySlotKind.TempStorage &&
										!ItemExpired(kvp.Value, kvp.Value.InventoryItemInfo.SlotId.Value));
			int maxCount = StaticData.Current.InventoryData.InventorySlots.Count(s => s.Kind == InventorySlotKind.TempStorage);
			// With 5 such items and 3 TempStorage slots defined, the result is 3.
			return currentCount <= maxCount ? currentCount : maxCount; // don't let to display more items than slots available
		}

		public int GetStorageItemQuantity () {
			if (this.Inventory == null || Inventory.InventoryItemsById == null) {
				return 0;
			}
			// Unlike the temporary count, this one does no expiry check and no clamp to the number
			// of slots.
			return Inventory.InventoryItemsById.Count(kvp => 
										kvp.Value.InventoryItemInfo.SlotId.HasValue && 
										StaticData.Current.InventoryData.GetSlot(kvp.Value.InventoryItemInfo.SlotId.Value).Kind == InventorySlotKind.Storage);
		}

		/// <summary>
		/// Returns the first user slot whose static definition lists the item's group and that no
		/// item occupies; the slot's kind and its Locked flag are not looked at.
		/// </summary>
		public UserInventorySlot GetActiveSlot(long itemId) {
			if (!HasData || 
			    Inventory.InventoryItemsById == null || 
			    Inventory.InventorySlotsById == null || 
				StaticData.Current.InventoryData == null || 
				StaticData.Current.InventoryData.InventorySlots == null) 
				return null;

			SceneObject soItem;
			if (!Inventory.InventoryItemsById.TryGetValue(itemId, out soItem))
				return null;

			if (soItem.Type.InventoryItemInfo == null) // item must be an inventor item
				return null;

			InventoryItemGroup group = soItem.Type.InventoryItemInfo.Group;
			// Collects ids of static slots whose InventoryItemGroups include the item's group.
			List<int> groupSlots = StaticData.Current.InventoryData.InventorySlots
				.Where(slot => slot.InventoryItemGroups != null && slot.InventoryItemGroups.Contains((int) group))
				.Select (slot => slot.Id).ToList();
			foreach (InventorySlotInfo slot in StaticData.Current.InventoryData.InventorySlots)
				if (slot.InventoryItemGroups != null && slot.InventoryItemGroups.Contains(group))
					groupSlots.Add (slot.Id);

			// Keeps only the user's slots that belong to those ids, in the order of
			// InventorySlotsById.
			var userSlots = new List<KeyValuePair<int, UserInventorySlot>>();
			foreach (var kvp in Inventory.InventorySlotsById)
				if (groupSlots.Contains(kvp.Key))
					userSlots.Add(kvp);

			// A slot counts as free when no item's SlotId equals its key; if every candidate is
			// occupied, null is returned.
			foreach (var userSlot in userSlots) {
				bool freeSlot = true;
				foreach (var invItemData in Inventory.InventoryItemsById) {
					if (invItemData.Value.InventoryItemInfo.SlotId.HasValue && invItemData.Value.InventoryItemInfo.SlotId.Value == userSlot.Key) {
						freeSlot = false;
					}
				}

				if (freeSlot) {
					return userSlot.Value;
				}
			}
			return null;
		}

		public int? GetFreeStorageSlotId() {
			if (!HasData) return null;
			foreach(var staticSlot in StaticData.Current.InventoryData.InventorySlots
				.Where(s => s.Kind == InventorySlotKind.Storage)) {
				// Items is null when there is no data, and GetSlot can be null for a slot the user
				// lacks, so both cases are checked before use.
				var userSlot = GetSlot(staticSlot.Id);
				if(userSlot != null && !Items.Any(i => i.InventoryItemInfo.SlotId.HasValue && i.InventoryItemInfo.SlotId.Value == staticSlot.Id) 
					&& !userSlot.Locked) {
					return staticSlot.Id;
				}
			}
			return null;
		}

		public bool CheckForLockedSlots()
		{
			// True when at least one of the user's slots is locked.
			return Inventory.InventorySlotsById.Any(s => s.Value.Locked);
		}

		/// <summary>
		/// Expired temporary items still count as occupying the slot here, unlike in
		/// GetInventoryItemBySlotId.
		/// </summary>
		public bool IsSlotFree (long slotId) {
			foreach (var inventoryItem in Inventory.InventoryItemsById) {
				if (inventoryItem.Value.InventoryItemInfo.SlotId == slotId && inventoryItem.Value.InventoryItemInfo.SlotId.HasValue) return false;
			}
			return true;
		}

		public UserInventorySlot GetSlot (int id) {
			if (!HasData) return null;
			UserInventorySlot slot;
			Inventory.InventorySlotsById.TryGetValue (id, out slot);
			return slot;
		}

		/// <summary>
		/// Also returns null when the slot dictionary itself is null or the id is missing.
		/// </summary>
		public static UserInventorySlot GetSlot (int id, UserInventoryData inventoryData) {
			if (inventoryData == null || inventoryData.InventorySlotsById == null) return null;
			UserInventorySlot slot;
			inventoryData.InventorySlotsById.TryGetValue (id, out slot);
			return slot;
		}

		public UserInventorySlot GetSlotByInventoryItemId (long itemId) {
			return GetSlotByInventoryItemId (itemId, Inventory);
		}

		/// <summary>
		/// Follows item, then its SlotId, then the slot, returning null as soon as any step is
		/// missing.
		/// </summary>
		public static UserInventorySlot GetSlotByInventoryItemId (long itemId, UserInventoryData inventoryData) {
			if (inventoryData == null) return null;
			SceneObject item = GetInventoryItem (itemId, inventoryData);
			if (item == null) return null;
			int? itemSlotId = item.InventoryItemInfo.SlotId;
			if (!itemSlotId.HasValue) return null;
			return GetSlot (itemSlotId.Value, inventoryData);
		}

		/// <summary>
		/// Sums the static prices of the PurchaseStorageSlotCount slot ids that follow
		/// LastUnlockedSlotId, so those ids must be consecutive. With LastUnlockedSlotId 4 and a
		/// count of 2, slots 5 and 6 must both exist and be locked, or the result is null. A count
		/// of 0 gives an empty Resources.
		/// </summary>
		public Common.Resources GetLockedSlotsPrice () {
			Common.Resources resources = new Common.Resources ();
			int resultSlotIdGuess = LastUnlockedSlotId;
			int numberOfSlotsPossibleToPurchase = AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount;
			for (int slot = 0; slot < numberOfSlotsPossibleToPurchase; slot++) {
				var userSlot = GetSlot (++resultSlotIdGuess);
				if (userSlot == null || !userSlot.Locked) return null; // user have incomplete inventory data
				var staticSlot = StaticData.Current.InventoryData.GetSlot (userSlot.Id);
				resources.Add (staticSlot.Price);
			}
			return resources;
		}

		public bool IsEnoughDust(double amount){
			// Spending exactly all the dust is allowed: 10 - 10 = 0 passes.
			return (Inventory.DustAmount - amount) >= 0;
		}

		/// <summary>
		/// Gives 0 when GetPowerBonus returns null, which happens when there is no data or no
		/// static inventory data.
		/// </summary>
		public double GetAttackPowerBonus (int troopsTypeId) {
			PowerBonus bonus = GetPowerBonus(troopsTypeId);
			if (bonus == null) return 0;
			return bonus.AttackBonus;
		}

		public double GetDefensePowerBonus (int troopsTypeId) {
			PowerBonus bonus = GetPowerBonus(troopsTypeId);
			if (bonus == null) return 0;
			return bonus.DefenseBonus;
		}

		/// <summary>
		/// Sums the bonuses of unsealed items in active slots that affect at least one troop type
		/// in the given group. For the current user, activity is decided by the user's slot and its
		/// static kind; otherwise only the item's SlotId is checked against
		/// ActiveInventorySlotsIds, so no user slot data is needed.
		/// </summary>
		public static PowerBonus GetPowerBonusByGroup (TroopsGroupId troopsGroupId, UserInventoryData inventoryData, bool isCurrentUser) {
			if (inventoryData == null || StaticData.Current.InventoryData == null) return null;
			PowerBonus powerBonus = new PowerBonus();
			foreach (SceneObject item in inventoryData.InventoryItemsById.Values) {
				if (item.InventoryItemInfo.Sealed) 
					continue;
				List<int> affectedTroopsTypeIds = item.Type.InventoryItemInfo.AffectedTroopsTypeIds;
				if (affectedTroopsTypeIds == null)
					continue;

				UserInventorySlot itemSlot;
				InventorySlotInfo itemSlotInfo;
				if (isCurrentUser) {
					itemSlot = GetSlotByInventoryItemId(item.Id, inventoryData);
					// When the item has no slot, GetSlotByInventoryItemId returns null and the
					// item is skipped.
					if (itemSlot == null)
						continue;
					itemSlotInfo = StaticData.Current.InventoryData.GetSlot(itemSlot.Id);
					if (itemSlotInfo == null)
						continue;
					if (itemSlotInfo.Kind != InventorySlotKind.Active)
						continue;
				} else {
					int? slotId = item.InventoryItemInfo.SlotId;
					if (slotId == null || !StaticData.Current.InventoryData.ActiveInventorySlotsIds.Contains(slotId.Value))
						continue;
				}

				
				// An item whose affected types include several types of this group is still added
				// only once, because of the break below.
				foreach (int troopsTypeId in affectedTroopsTypeIds) {
					var troopsSceneObjectType = StaticData.GetObjectType(troopsTypeId);
					if (troopsSceneObjectType == null || troopsSceneObjectType.TroopsInfo.GroupId != troopsGroupId)
						continue;

					var itemPowerBonus = GetInventoryItemPowerBonus(item);
					powerBonus.AttackBonus += itemPowerBonus.AttackBonus;
					powerBonus.DefenseBonus += itemPowerBonus.DefenseBonus;
					break;// Since an inventory item can only affect a particular troop type once,
					      //we can safely exit this loop soon as we addded its bonuses.
				}
			}
			return powerBonus;
		}
		
		public PowerBonus GetPowerBonusByGroup(TroopsGroupId troopsGroupId) {
			return GetPowerBonusByGroup(troopsGroupId, Inventory, true);
		}

		/// <summary>
		/// Sums the bonuses of unsealed items whose type affects this exact troop type and whose
		/// slot's static kind is Active; it returns an empty bonus when none qualify.
		/// </summary>
		public PowerBonus GetPowerBonus (int troopsTypeId) {
			if (!HasData || StaticData.Current.InventoryData == null) return null;
			PowerBonus powerBonus = new PowerBonus();
			foreach (SceneObject item in Inventory.InventoryItemsById.Values) {
				if (item.InventoryItemInfo.Sealed) 
					continue;

				SceneObjectType soType = item.Type;
					if (soType.InventoryItemInfo.AffectedTroopsTypeIds == null || !soType.InventoryItemInfo.AffectedTroopsTypeIds.Contains(troopsTypeId))
						continue;

				// Same rule as above: an unslotted item that affects this troop type makes
				// itemSlot null and is skipped here.
				UserInventorySlot itemSlot = GetSlotByInventoryItemId(item.Id);
				if (itemSlot == null) continue;
				InventorySlotInfo itemSlotInfo = StaticData.Current.InventoryData.GetSlot(itemSlot.Id);

				if (itemSlotInfo == null) continue;

				//if user have item in its active slot
				if (itemSlotInfo.Kind == InventorySlotKind.Active) {
					PowerBonus curBonus = GetInventoryItemPowerBonus(item);
					powerBonus.AttackBonus += curBonus.AttackBonus;
					powerBonus.DefenseBonus += curBonus.DefenseBonus;
				}
			}
			return powerBonus;
		}
		
		/// <summary>
		/// Adds the base bonus plus the LevelInfos entries for every level from 0 to maxLevel
		/// inclusive. With base attack 5, level 2 and level attacks 1, 2 and 3, the total is 11.
		/// Passing level computes the bonus for a level other than the item's current one.
		/// LevelInfos must hold at least maxLevel + 1 entries.
		/// </summary>
		public static PowerBonus GetInventoryItemPowerBonus (SceneObject item, int? level = null) {
			PowerBonus powerBonus = new PowerBonus();
			powerBonus.AttackBonus += item.InventoryItemInfo.BaseAttackBonus; // item initial bonus, not dependent from level
			powerBonus.DefenseBonus += item.InventoryItemInfo.BaseDefenseBonus;
			int maxLevel = level == null ? item.Level : level.Value;
			for (int i = 0; i <= maxLevel; ++i) {
				// Yes, we must get the bonuses for all the levels from 0 to maxLevel
				powerBonus.AttackBonus += item.Type.InventoryItemInfo.LevelInfos[i].AttackBonus; 
				powerBonus.DefenseBonus += item.Type.InventoryItemInfo.LevelInfos[i].DefenseBonus;
			}
			return powerBonus;
		}
	}
}
