/*
 * Diplomatic status toward one alliance: its id, the status type and a free-text description.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class DiplomaticStatus
	{
		[Json("i")]
		public long AllianceId;

		[Json("s")]
		public DiplomaticStatusTypeId TypeId;

		[Json("d")]
		public string Description;
	}
}
