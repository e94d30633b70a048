/*
 * JSON settings for dynamic mines: a revision, mine type info keyed by int id, the mining delay
 * and free-mine inactivity timeout in hours, and the default limit on occupied mines.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.DynamicMines
{
    public class DynamicMinesConfiguration
    {
        [JsonAttribute("r")]
        public long Revision;

        [JsonAttribute("m")]
        public Dictionary<int, MineTypeInfo> MineTypeInfos;

        [JsonAttribute("d")]
        public double MiningDelayHours;

        [JsonAttribute("f")]
        public double FreeMineInactivityTimeoutHours;

        [JsonAttribute("o")]
        public int OccupiedMinesDefaultLimit;
    }
}
