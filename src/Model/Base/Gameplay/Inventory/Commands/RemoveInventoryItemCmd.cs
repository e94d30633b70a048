/*
 * Deletes a sealed item from the user's inventory. Validate requires the static data and a loaded
 * inventory, and it requires the item to exist and be sealed; unsealed items are refused. PreEdit
 * removes the item by id and raises the change event. Undo reinserts the same object that Validate
 * cached. There is no Edit step, and the output type is Void.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;
using Void = Assets.Model.Base.Network.GameServer.Void;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
	public class RemoveInventoryItemCmd : UserEditCmd<RemoveInventoryItemCmd.Input, Void>
	{
		public RemoveInventoryItemCmd(long itemId)
		{
			var input = new Input();
			input.InventoryItemId = itemId;

			Init("RemoveInventoryItem", input);
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			if (StaticData.Current.InventoryData == null)
			{
				throw new ClientLogicException("Static inventory data is not initialized!");
			}

			// Unlike the other checks, this failure is raised as an ArgumentException.
			if (user.Inventory == null || user.Inventory.HasData == false)
			{
				throw new ArgumentException("User inventory data is empty");
			}

			_inventoryItemToDelete = user.Inventory.GetInventoryItem(input.InventoryItemId);
			if (_inventoryItemToDelete == null)
			{
				throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Unable to find requested item");
			}

			// Only sealed items may be deleted through this command.
			if (!_inventoryItemToDelete.InventoryItemInfo.Sealed)
			{
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsNotSealed, "Deleting unsealed items is disabled");
			}
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{	
			user.Inventory.TryRemoveInventoryItem(_inventoryItemToDelete.Id);
			user.Inventory.OnInventoryChanged.Enqueue();
		}	

		protected override bool Undo(UserEditContext user, Input input)
		{
			user.Inventory.TryUndoInventoryItemRemove(_inventoryItemToDelete);
			user.Inventory.OnInventoryChanged.Enqueue();

			return false;
		}

		public class Input
		{
			[Json("i")]
			public long InventoryItemId;
		}
		
		/// <summary>
		/// This reference is held from Validate so that Undo can hand the same object back to the
		/// inventory.
		/// </summary>
		private SceneObject _inventoryItemToDelete;
	}
}
