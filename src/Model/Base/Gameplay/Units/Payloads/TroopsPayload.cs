/*
 * Troops carried by a unit, with optional support troops from other users, a flag for robbing
 * resources, carried resources and a slot id. Support lookups search the list by owner user id. A
 * null list means no support, while an empty list still counts as having support.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Units.Payloads
{
	public class TroopsPayload
	{
		[JsonAttribute("o")] public TroopsOrderId Order;
		[JsonAttribute("t")] public Troops.Troops Troops;
		[JsonAttribute("s")] public List<SupportTroops> SupportTroops;
		[JsonAttribute("x")] public bool RobResources;
		[JsonAttribute("r")] public Resources Resources;
		[JsonAttribute("si")] public int? SlotId;

		/// <summary>
		/// MemberwiseClone copies references, so the copy shares its Troops, SupportTroops and
		/// Resources objects with the original.
		/// </summary>
		public TroopsPayload ShallowCopy()
		{
			return (TroopsPayload)MemberwiseClone();
		}

		public bool HasSupport
		{
			get
			{
				return SupportTroops != null;
			}
		}

		public bool IsSupportedBy(long userId)
		{
			return HasSupport && SupportTroops.Any(tr => tr.OwnerUserId == userId);
		}

		public SupportTroops GetSupportTroops(long userId)
		{
			return (SupportTroops != null) ? SupportTroops.FirstOrDefault(tr => tr.OwnerUserId == userId) : null;
		}
	}

	public class SupportTroops
	{
		[JsonAttribute("o")] public long OwnerUserId;
		[JsonAttribute("t")] public Troops.Troops Troops;
	}
}
