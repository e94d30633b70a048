/*
 * An optional arrival date for a unit pending arrival; null means no date is set.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Units.States
{
	public class UnitStatePendingArrival
	{
		[JsonAttribute("a")] 
		public DateTime? ArrivalDate;
	}
}
