/*
 * Unseals a stored item, with the result decided by the server. Validate only checks that the item
 * exists, is sealed and sits in a slot. Edit uses the returned type id to replace the item's type,
 * applies the returned attack and defense bonuses and clears the Sealed flag. It also removes from
 * the user's black market the item that matches the new type. All state changes happen in Edit.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Inventory.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Commands
{
	public class UnsealInventoryItemCmd : UserEditCmd<UnsealInventoryItemCmd.Input, UnsealInventoryItemCmd.Output>
	{
		public UnsealInventoryItemCmd(long itemId)
		{
			var input = new Input();
			input.InventoryItemId = itemId;

			Init("UnsealInventoryItem", input);
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			_item = user.Inventory.GetInventoryItem(input.InventoryItemId);
			if (_item == null)
			{
				throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindInventoryItem, "Could not find item in user's inventory");
			}

			// Rejects items that are already unsealed or have no slot.
			if (!_item.InventoryItemInfo.Sealed || _item.InventoryItemInfo.SlotId == null)
			{
				throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsSealed, "Item is not sealed or not in storage");
			}
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			SceneObjectType nextItem = StaticData.GetObjectType(output.TypeId);
			InventoryItemRareness rareness = nextItem.InventoryItemInfo.Rareness;
			int? technologyTypeId = nextItem.InventoryItemInfo.RequiredTier;
			// The black market item is matched by the new type's rareness and by its RequiredTier
			// compared against RequiredTechnology; the first match found is used.
			BlackMarketItem originalBoughtItem = StaticData.Current.BlackMarketData.Items.Find(i => 
				i.InventoryKeyData != null &&
				i.InventoryKeyData.Rareness == rareness &&
				i.InventoryKeyData.RequiredTechnology == technologyTypeId);
			user.BlackMarket.RemoveItem(originalBoughtItem.Id);

			// The type comes from the server's type id, so the unsealed item can become a
			// different object type.
			_item.Type = nextItem;
			_item.InventoryItemInfo.BaseAttackBonus = output.BaseAttackBonus;
			_item.InventoryItemInfo.BaseDefenseBonus = output.BaseDefenseBonus;
			_item.InventoryItemInfo.Sealed = false;

			user.Inventory.OnInventoryChanged.Enqueue();
		}
			
		#region Inner classes
		public class Input
		{
			[Json ("i")]
			public long InventoryItemId;
		}

		/// <summary>
		/// The type id and both bonuses are chosen by the server and applied in Edit.
		/// </summary>
		public class Output
		{
			[Json ("i")]
			public int TypeId;

			[Json ("a")]
			public double BaseAttackBonus;

			[Json ("d")]
			public double BaseDefenseBonus;
		}
		#endregion

		private SceneObject _item;
	}
}
