/*
 * Timing of a moving unit: its departure and arrival instants and its original travel duration,
 * plus flags for canceling and for hiding in a bunker.
 */
using System;
using Assets.Model.Base.Gameplay.Static;
using Json;
using TimeSpan = System.TimeSpan;
using DateTime = System.DateTime;

namespace Assets.Model.Base.Gameplay.Units.States
{
	public class UnitStateMoving
	{
		[JsonAttribute("d")] public DateTime DepartureTime;
		[JsonAttribute("a")] public DateTime ArrivalTime;
		[JsonAttribute("o")] public TimeSpan OriginalTravelTime;
		[JsonAttribute("c")] public bool Canceling;
		[JsonAttribute("h")] public bool HideInBunker;
	}
}
