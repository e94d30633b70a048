using System;
using Json;

namespace Assets.Model.Base.Gameplay.Map
{
    /// <summary>
    /// Cooldown start times; null means never used.
    /// </summary>
    public class UserMapData
    {
        [JsonAttribute("l")]
        public DateTime? LastTeleportationTime;

        [JsonAttribute("r")]
        public DateTime? LastRandomTeleportationTime;
    }
}
