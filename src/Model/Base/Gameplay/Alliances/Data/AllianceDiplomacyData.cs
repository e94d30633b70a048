/*
 * List of diplomatic statuses, each naming another alliance by id.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceDiplomacyData
	{
		[Json("s")]
		public List<DiplomaticStatus> DiplomaticStatuses;
	}
}
