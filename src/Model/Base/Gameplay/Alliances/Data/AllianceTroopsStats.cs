/*
 * TroopsStats pairs a troop count with its power. AllianceUserTroopsStats holds four such maps,
 * each keyed by an int group: attack, defence, intelligence and attacking intelligence.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Data
{
	public class TroopsStats
	{
		[Json("c")]
		public long Count;

		[Json("p")]
		public double Power;
	}

	public class AllianceUserTroopsStats
	{
		[Json("a")]
		public Dictionary<int, TroopsStats> AttackPowerByGroup;

		[Json("d")]
		public Dictionary<int, TroopsStats> DefensivePowerByGroup;

		[Json("i")]
		public Dictionary<int, TroopsStats> IntelligencePowerByGroup;

		[Json("s")]
		public Dictionary<int, TroopsStats> AttackingIntelligencePowerByGroup;
	}
}
