/*
 * A unit state whose only field, serialized under key t, flags a trading unit.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Units.States
{
	public class UnitStateCanceling
	{
		[JsonAttribute("t")] public bool TradingUnit;
	}
}
