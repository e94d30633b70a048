/*
 * A known-alliance request from another alliance: its id, the requested type and the date.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class KnownAllianceRequest
	{
		[Json("a")]
		public long FromAllianceId;

		[Json("t")]
		public KnownAllianceType Type;

		[Json("d")]
		public DateTime Date;
	}
}
