/*
 * Describes a slot extension as a list of slot ids plus a friends-only flag; equality looks only
 * at the slot ids.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
	public class SectorSlotExtension
	{
		[JsonAttribute("s")]
		public List<int> SlotIds;

		[JsonAttribute("f")]
		public bool IsForFriends;

		/// <summary>
		/// Leaves IsForFriends at false.
		/// </summary>
		public SectorSlotExtension(List<int> slotIds)
		{
			SlotIds = slotIds;
		}

		public SectorSlotExtension(List<int> slotIds, bool isForFriends)
		{
			SlotIds = slotIds;
			IsForFriends = isForFriends;
		}

		public bool Equals(SectorSlotExtension other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// IsForFriends is not compared.
			return SlotsAreSame(other.SlotIds);
		}

		/// <summary>
		/// The counts must be equal, and each id in the argument must appear in SlotIds; order is
		/// ignored. So [1,1,2] and [1,2,2] count as the same.
		/// </summary>
		private bool SlotsAreSame(IList<int> slotIds)
		{
			return slotIds.Count == SlotIds.Count &&
				slotIds.All(id => SlotIds.Contains(id));
		}
	}
}
