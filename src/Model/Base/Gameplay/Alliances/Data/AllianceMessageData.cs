/*
 * Daily message counters for the alliance leader and for deputies, with a message-sent date.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class AllianceMessageData
	{
		[Json("t")]
		public DateTime MessageSentDate;

		[Json("l")]
		public int LeaderDailyMessagesSent;

		[Json("d")]
		public int DeputiesDailyMessagesSent;
	}
}
