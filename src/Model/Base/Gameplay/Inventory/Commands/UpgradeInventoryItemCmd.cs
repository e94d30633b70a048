/*
 * Starts a level upgrade of an inventory item, paid in dust. Validate checks that the item exists
 * and is below its maximum level, and that it is unsealed and not in TempStorage. It also checks
 * that no other non-destruction construction is running and that the user can afford the next
 * level's price. It caches that price and the current construction times. PreEdit deducts the
 * price and starts the construction period. Edit applies the server's finish time and settles any
 * price difference. Undo refunds the price and restores the times.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
	public class UpgradeInventoryItemCmd : UserEditCmd<UpgradeInventoryItemCmd.Input, UpgradeInventoryItemCmd.Output>
	{
		public UpgradeInventoryItemCmd(long inventoryItemId)
		{
			var input = new Input();
			input.InventoryItemId = inventoryItemId;

			Init("UpgradeInventoryItem", input);
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			if (user.Inventory.Items == null)
			{
				throw new ClientLogicException("User inventory data is not initialized");
			}

			_inventoryItem = user.Inventory.GetInventoryItem(input.InventoryItemId);
			if (_inventoryItem == null)
			{
				throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Could not find item in user's inventory");
			}
			// Level + 1 must stay below LevelInfos.Length to be upgradable.
			if (_inventoryItem.ConstructionInfo.Level + 1 >= _inventoryItem.Type.SaleableInfo.LevelInfos.Length)
			{
				// For example, with five LevelInfos entries, level 3 may still upgrade, but level
				// 4 fails here.
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemMaxLevelReached, "Item's level is maximal already");
			}

			var slot = _inventoryItem.InventoryItemInfo.SlotId == null ? null : StaticData.Current.InventoryData.GetSlot(_inventoryItem.InventoryItemInfo.SlotId.Value);
			// Unlike powdering, any slot kind except TempStorage is accepted.
			if(_inventoryItem.InventoryItemInfo.Sealed || slot == null || slot.Kind == Data.InventorySlotKind.TempStorage)
			{
				throw new ClientLogicException("Item is temp or sealed");
			}

			// Items being powdered are ignored, so only another upgrade blocks this one.
			if (user.Inventory.Items.Any(x => x.ConstructionInfo != null && !x.ConstructionInfo.IsDestruction && x.BuildingInProgress()))
			{
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Another item is in progress");
			}

			// The price is that of the target level; an item at level 2 pays
			// LevelInfos[3].DustPrice.
			_dustPrice = _inventoryItem.Type.SaleableInfo.LevelInfos[_inventoryItem.ConstructionInfo.Level + 1].DustPrice;
			var enough = user.Inventory.IsEnoughDust(_dustPrice);
			if (!enough)
			{
				throw new ClientLogicException(ErrorCode.Inventory_NotEnoughDust, "Not enough dust");
			}

			_prevConstructionStartTime = _inventoryItem.ConstructionInfo.ConstructionStartTime;
			_prevConstructionFinishTime = _inventoryItem.ConstructionInfo.ConstructionFinishTime;
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			// Dust is taken locally before the server confirms, so Edit and Undo settle against
			// this amount.
			user.Inventory.SubtractDust(_dustPrice);
			user.ConstructionData.SetConstructionPeriod(_inventoryItem, user.Normalization.Time);
			user.Inventory.OnInventoryChanged.Enqueue();
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			DateTime? prevDate = _inventoryItem.ConstructionInfo.ConstructionFinishTime;
			// The server price and the local price are compared exactly.
			var res = output.DustPrice.CompareTo(_dustPrice) == 0;

			_inventoryItem.ConstructionInfo.ConstructionFinishTime = output.FinishTime;
			if (!res)
			{
				// The difference is settled here: a local price of 100 against a server price of
				// 80 adds 20, while a server price of 120 passes -20.
				user.Inventory.AddDust(_dustPrice - output.DustPrice);
			}

			if (prevDate != output.FinishTime || prevDate == null || !res)
			{
				user.Inventory.OnInventoryChanged.Enqueue();
			}
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			// Returns the full price that PreEdit deducted.
			user.Inventory.AddDust(_dustPrice);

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

		public class Output
		{
			[Json ("d")]
			public double DustPrice;
			
			[Json("t")]
			public DateTime FinishTime;
		}
		#endregion

		private SceneObject _inventoryItem;
		private double _dustPrice;
		private DateTime? _prevConstructionStartTime;
		private DateTime? _prevConstructionFinishTime;
	}
}
