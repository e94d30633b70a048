/*
 * Serialized data for a sealed item: its rareness and the ids of the troop groups it affects.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Data
{
	public class SealedInventoryItemData
	{
		public SealedInventoryItemData(InventoryItemRareness rareness, List<int> affectedTroopsGroups)
		{
			Rareness = rareness;
			AffectedTroopsGroups = affectedTroopsGroups;
		}

		#region Json
		[Json("r")]
		public InventoryItemRareness Rareness;

		[Json("g")]
		public List<int> AffectedTroopsGroups;
		#endregion
	}
}
