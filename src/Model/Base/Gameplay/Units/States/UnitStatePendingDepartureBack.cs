/*
 * Holds the departure time requested for a unit waiting to head back.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Units.States
{
	public class UnitStatePendingDepartureBack
	{
		[JsonAttribute("d")] public DateTime DesiredDepartureTime;
	}
}
