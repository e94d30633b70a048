/*
 * Serialized world location state: its list of units and the last unit id recorded.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Units;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.World
{
	public class LocationWorldData
	{
		[JsonAttribute("i")]
		public long LastUnitId;
		
		[JsonAttribute("u")]
		public List<Unit> Units;
	}
}
