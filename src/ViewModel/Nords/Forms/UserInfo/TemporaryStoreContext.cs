/*
 * Temporary inventory storage panel. Set stores the select and expire callbacks and then rebuilds
 * Slots from the temp-storage slot definitions. Slots holding an item come first, ordered by issue
 * time; the rest follow in static-data order. Each slot state captures the callbacks, so Set must
 * assign them before building.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Assets.ViewModel.Nords.Forms.UserInfo
{
	public class TemporaryStoreContext : SimpleContext
	{
		private Action<InventorySlotItem> _onSelected;

		private Action _onExpired;

		public readonly Collection<InventorySlotItem> Slots = new Collection<InventorySlotItem>();

		public TemporaryStoreContext()
		{
		}

		public void Set(UserReadContext user, Action<InventorySlotItem> onSelected, Action OnExpired)
		{
			_onSelected = onSelected;
			_onExpired = OnExpired;
			// GetSlots is lazy, so the callbacks are read while Set2 enumerates it, which is after
			// they were assigned above.
			CollectionUtils.Set2<InventorySlotItem, InventorySlotItem.State>(Slots, user, this.GetSlots(user));
		}

		private IEnumerable<InventorySlotItem.State> GetSlots(UserReadContext user)
		{
			foreach (InventorySlotInfo slot in GetTemporaryInventorySlots(user))
			{
				yield return new InventorySlotItem.State
				{
					IsTemporary = true,
					SlotInfo = slot,
					OnClick = _onSelected,
					OnExpired = _onExpired,
					SlotKind = InventorySlotKind.TempStorage,
					GameData = user.RawGameData,
					IsClickable = true
				};
			}
		}

		/// <summary>
		/// A slot goes into the first group only if the user has it, it is unlocked and it holds an
		/// item. Missing, locked or empty slots go to the tail.
		/// </summary>
		private static IEnumerable<InventorySlotInfo> GetTemporaryInventorySlots(UserReadContext user)
		{
			List<InventorySlotInfo> items = new List<InventorySlotInfo>();
			List<InventorySlotInfo> itemsWithoutSlot = new List<InventorySlotInfo>();
			foreach (InventorySlotInfo itemSlot in StaticData.Current.InventoryData.GetSlots(InventorySlotKind.TempStorage))
			{
				UserInventorySlot slot = user.Inventory.GetSlot(itemSlot.Id);
				if (slot != null && !slot.Locked)
				{
					SceneObject inventoryItemBySlotId = user.Inventory.GetInventoryItemBySlotId(itemSlot.Id);
					if (inventoryItemBySlotId != null)
					{
						items.Add(itemSlot);
						continue;
					}
				}

				itemsWithoutSlot.Add(itemSlot);
			}

			// OrderBy is stable, so items with equal issue times keep their static-data order. The
			// lookup cannot return null here, because only slots with an item reached this list.
			items = items.OrderBy(itemSlot =>
			{
				SceneObject inventoryItemBySlotId = user.Inventory.GetInventoryItemBySlotId(itemSlot.Id);
				return inventoryItemBySlotId.InventoryItemInfo.IssueTime;
			}).ToList();
			items.AddRange(itemsWithoutSlot);
			return items;
		}

		/// <summary>
		/// Deselects every slot matching the predicate; other selections are left as they are.
		/// </summary>
		public void DeselectByCondition(Func<InventorySlotItem, bool> predicate)
		{
			foreach (InventorySlotItem context in Slots.Where(predicate))
			{
				context.Deselect();
			}
		}
	}
}
