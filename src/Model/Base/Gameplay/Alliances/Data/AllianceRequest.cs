/*
 * A request record: the requesting user's id and its date.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceRequest
	{
		[Json("i")]
		public long UserId;

		[Json("d")]
		public DateTime Date;
	}
}
