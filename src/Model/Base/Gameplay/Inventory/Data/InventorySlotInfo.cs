/*
 * Static definition of an inventory slot: its id, its kind, an optional price and the ids of the
 * item groups it accepts. One constructor takes a group list, which may be null. The other wraps a
 * single InventoryItemGroup in a one-item list.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;
using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Inventory.Data
{
	public class InventorySlotInfo 
	{
		public InventorySlotInfo(int id,
		                         InventorySlotKind kind,
								 Resources price = null, 
								 List<int> inventoryItemGroups = null)
		{
			Id = id;
			Kind = kind;
			Price = price;
			InventoryItemGroups = inventoryItemGroups;
		}

		public InventorySlotInfo(int id,
								 InventorySlotKind kind,
								 InventoryItemGroup inventoryItemGroup,
								 Resources price = null)
		{
			Id = id;
			Kind = kind;
			Price = price;
			// The enum value is stored as its int value, matching the list form used by the other
			// constructor.
			InventoryItemGroups = new List<int>{ (int)inventoryItemGroup };
		}

		public bool IsActive()
		{
			// Active means an Active-kind slot that accepts at least one item group.
			return Kind == InventorySlotKind.Active && InventoryItemGroups != null && InventoryItemGroups.Count > 0;
		}

		#region Json
		/// <summary>
		/// Id and Kind are what the commands read when they check a slot kind.
		/// </summary>
		[Json("i")]
		public int Id;

		[Json("k")]
		public InventorySlotKind Kind;

		[Json("g")]
		public List<int> InventoryItemGroups;

		[Json("p")]
		public Resources Price;
		#endregion
	}
}
