/*
 * Per-user slot state: its id and whether it is locked; ReorderInventoryCmd refuses locked
 * targets.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Inventory.Data
{
	public class UserInventorySlot
	{
		public UserInventorySlot(int id,
		                         bool locked)
		{
			Id = id;
			Locked = locked;
		}

		#region Json
		[Json("i")]
		public int Id;

		[Json("u")]
		public bool Locked;
		#endregion
	}
}
