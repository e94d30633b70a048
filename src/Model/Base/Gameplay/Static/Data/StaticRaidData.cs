/*
 * GetLocationType returns the first raid location type with the given id, or null when none
 * matches.
 */
using Assets.Model.Base.Gameplay.Raids.Data;
using Json;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticRaidData
    {
        [JsonAttribute("t")] public List<RaidLocationType> RaidLocationTypes;

        public RaidLocationType GetLocationType(RaidLocationTypeId typeId)
        {
            return RaidLocationTypes.FirstOrDefault(l => l.Id == typeId);
        }
    }
}
