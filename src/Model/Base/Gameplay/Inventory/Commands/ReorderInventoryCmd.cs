/*
 * Moves inventory items into new slots, given a map from item id to slot id. Validate resolves
 * each entry to an item and a user slot. It rejects unknown items, items with no slot, unknown or
 * locked target slots, and items whose current slot is not Storage-kind. For each item it records
 * the requested slot and the current static slot. PreEdit writes the new slot ids and Undo writes
 * the old ones back. Both look the items up again by id.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;
using Void = Assets.Model.Base.Network.GameServer.Void;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
	public class ReorderInventoryCmd : UserEditCmd<ReorderInventoryCmd.Input, Void>
	{
		public ReorderInventoryCmd(Dictionary<long, int> inventorySlotByItem)
		{
			var input = new Input();
			input.InventorySlotByItem = inventorySlotByItem;

			Init("ReorderInventory", input);
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			if (StaticData.Current.InventoryData == null)
			{
				throw new ClientLogicException("Static inventory data is not initialized!");
			}
			if (user.Inventory.Items == null)
			{
				throw new ClientLogicException("User inventory data is empty!");
			}

			// Both maps are rebuilt on each validation, so an earlier run leaves nothing behind.
			_requestedSlotByItem = new Dictionary<SceneObject, UserInventorySlot>();
			_oldSlotIdByItem = new Dictionary<SceneObject, InventorySlotInfo>();

			foreach (var pair in input.InventorySlotByItem)
			{
				var item = user.Inventory.GetInventoryItem(pair.Key);
				var requestedSlot = user.Inventory.GetSlot(pair.Value);
				// One bad entry rejects the whole reorder before anything is changed.
				if (item == null || item.InventoryItemInfo.SlotId == null || requestedSlot == null || requestedSlot.Locked)
				{
					throw new ArgumentException("Invalid slot data!");
				}

				// The current slot is looked up in static data, which is where its kind is
				// defined.
				var currentSlot = StaticData.Current.InventoryData.GetSlot(item.InventoryItemInfo.SlotId.Value);
				if (currentSlot.Kind != InventorySlotKind.Storage)
				{
					throw new ArgumentException("Invalid slot data");
				}

				_requestedSlotByItem[item] = requestedSlot;
				// Despite the field name, this stores the whole static slot; Undo reads only its
				// Id.
				_oldSlotIdByItem[item] = currentSlot;
			}

			// The input keys are distinct ids, so the counts differ only when two ids resolve to
			// the same SceneObject key.
			if (input.InventorySlotByItem.Count != _requestedSlotByItem.Count)
			{
				throw new ArgumentException("Number of reordered items is different from current!");
			}
		}


		protected override void PreEdit(UserEditContext user, Input input)
		{
			foreach (var pair in _requestedSlotByItem)
			{
				// Each item is fetched again by id rather than taken from the cached key object.
				SceneObject item = user.Inventory.GetInventoryItem(pair.Key.Id);
				item.InventoryItemInfo.SlotId = pair.Value.Id;
			}

			user.Inventory.OnInventoryChanged.Enqueue();
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			foreach (var pair in _oldSlotIdByItem)
			{
				SceneObject item = user.Inventory.GetInventoryItem(pair.Key.Id);
				item.InventoryItemInfo.SlotId = pair.Value.Id;
			}

			user.Inventory.OnInventoryChanged.Enqueue();

			return false;
		}


		public class Input
		{
			[Json("i")]
			public Dictionary<long, int> InventorySlotByItem;
		}

		private Dictionary<SceneObject, UserInventorySlot> _requestedSlotByItem;
		private Dictionary<SceneObject, InventorySlotInfo> _oldSlotIdByItem;
	}
}
