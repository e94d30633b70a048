/*
 * Serializable choice slot holding alternative reward bundles, plus dynamic and strategy-unit
 * calculation flags.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Quests.Data
{
	public class SelectableBonusSlot
	{
		[Json.Json("d")]
		public bool IsDynamic;

		[Json.Json("l")]
		public List<QuestBonuses> Bonuses;

		[Json.Json("s")]
		public bool SkipStrategyUnitsCalc;
	}
}
