/*
 * Groups the user, location and alliance note lists of one map result, serialized under the
 * one-letter JSON keys n, l and a.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Json;

namespace Assets.Model.Base.Gameplay.Map
{
    public class MapOutput
    {
		[JsonAttribute("n")]
		public List<UserNote> UserNotes;
		
        [JsonAttribute("l")]
        public List<LocationNote> LocationNotes;

        [JsonAttribute("a")]
        public List<AllianceNote> AllianceNotes;
    }
}
