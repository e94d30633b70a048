/*
 * Serializable weight tables keyed by int: one for other rewards, one for troops and one for
 * black-market items.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class QuestBonusesWeights
	{
		/// <summary>
		/// Creates all three tables empty, so a new instance has no null dictionary.
		/// </summary>
		public QuestBonusesWeights()
		{
			this.Other = new Dictionary<int, long>();
			this.Troops = new Dictionary<int, long>();
			this.BlackMarketItems = new Dictionary<int, long>();
		}

		[Json.Json("o")]
		public Dictionary<int, long> Other;

		[Json.Json("t")]
		public Dictionary<int, long> Troops;

		[Json.Json("i")]
		public Dictionary<int, long> BlackMarketItems;
	}
}
