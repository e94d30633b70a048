/*
 * Starts powdering a stored inventory item by running a destruction timer on it, as a user edit
 * command. Validate finds the item, requires it to be unsealed, in a Storage-kind slot, not
 * upgrading or already powdering, and requires that no other item is powdering. It caches the item
 * and its construction times. PreEdit marks the item as being destroyed and starts its destruction
 * period. Edit then applies the server's finish time and dust amount. Undo restores the cached
 * times and the powder counter. Validate must run first, because every later step reads the fields
 * it sets.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
	public class PowderInventoryItemCmd : UserEditCmd<PowderInventoryItemCmd.Input, PowderInventoryItemCmd.Output>
	{
		public PowderInventoryItemCmd(long inventoryItemId)
		{
			var input = new Input();
			input.InventoryItemId = inventoryItemId;

			Init("PowderInventoryItem", input);
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			if (StaticData.Current.InventoryData == null)
			{
				throw new ClientLogicException("Static inventory data is not initialized");
			}

			_inventoryItem = user.Inventory.GetInventoryItem(input.InventoryItemId);
			if (_inventoryItem == null)
			{
				throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Could not find item in user's inventory");
			}

			// A null SlotId gives a null slot, which the next check rejects along with sealed
			// items and items in any slot kind other than Storage.
			var slot = _inventoryItem.InventoryItemInfo.SlotId == null ? null : StaticData.Current.InventoryData.GetSlot(_inventoryItem.InventoryItemInfo.SlotId.Value);
			if(_inventoryItem.InventoryItemInfo.Sealed || slot == null || slot.Kind != Data.InventorySlotKind.Storage)
			{
				throw new ClientLogicException("Item is temp or sealed");
			}

			// A finish time on an item that is not being destroyed means an upgrade is running.
			if (_inventoryItem.ConstructionInfo.ConstructionFinishTime != null && !_inventoryItem.ConstructionInfo.IsDestruction)
			{
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Item is upgrading");
			}

			if (_inventoryItem.ConstructionInfo.ConstructionFinishTime != null && _inventoryItem.ConstructionInfo.IsDestruction)
			{
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsPowdering, "Item is powdering");
			}

			// Only one item in the whole inventory may be powdering at a time.
			if (user.Inventory.Items.Any(x => x.DestructionInProgress()))
			{
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsPowdering, "Another item is powdering already");
			}

			// These times are kept so that Undo can put back exactly what SetDestructionPeriod
			// overwrites.
			_prevConstructionStartTime = _inventoryItem.ConstructionInfo.ConstructionStartTime;
			_prevConstructionFinishTime = _inventoryItem.ConstructionInfo.ConstructionFinishTime;
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			DateTime time = AppModel.ServerTime.UtcNow;

			_inventoryItem.ConstructionInfo.IsDestruction = true;
			InventorySettings settings = AppModel.Settings.Features.Inventory;
			// The user's first powder gets the configured FirstPowderSec duration; for example,
			// with the counter at 0 that value is passed and the counter becomes 1. Every later
			// powder passes null.
			user.ConstructionData.SetDestructionPeriod(_inventoryItem, time, user.Stats.PowderedInventoryItems == 0 ? settings.FirstPowderSec : (long?) null);
			user.Stats.PowderedInventoryItems++;

			user.Inventory.OnInventoryChanged.Enqueue();
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			DateTime? prevDate = _inventoryItem.ConstructionInfo.ConstructionFinishTime;
			double prevDust = user.Inventory.DustAmount;

			// The server values replace the locally estimated finish time and the dust total
			// outright.
			_inventoryItem.ConstructionInfo.ConstructionFinishTime = output.FinishTime;
			user.Inventory.DustAmount = output.DustAmount;

			// The change event is raised only if the finish time or the dust actually changed, or
			// if no finish time existed before. Dust is compared exactly with CompareTo.
			if (prevDate != output.FinishTime || prevDate == null || prevDust.CompareTo(output.DustAmount) != 0)
			{
				user.Inventory.OnInventoryChanged.Enqueue();
			}
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			// Rolls back the flag and counter set in PreEdit and restores the cached construction
			// times.
			_inventoryItem.ConstructionInfo.IsDestruction = false;
			user.Stats.PowderedInventoryItems--;

			_inventoryItem.ConstructionInfo.ConstructionStartTime = _prevConstructionStartTime;
			_inventoryItem.ConstructionInfo.ConstructionFinishTime = _prevConstructionFinishTime;

			user.Inventory.OnInventoryChanged.Enqueue();

			return false;
		}

		#region Inner classes
		public class Input
		{
			[Json ("i")]
			public long InventoryItemId;
		}

		/// <summary>
		/// Edit copies both fields into the item and the inventory.
		/// </summary>
		public class Output
		{
			[Json ("d")]
			public double DustAmount;
			
			[Json("t")]
			public DateTime FinishTime;
		}
		#endregion

		/// <summary>
		/// Set in Validate and used by every later step.
		/// </summary>
		private SceneObject _inventoryItem;
		private DateTime? _prevConstructionStartTime;
		private DateTime? _prevConstructionFinishTime;
	}
}
