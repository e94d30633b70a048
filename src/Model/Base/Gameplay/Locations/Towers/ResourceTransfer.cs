/*
 * Records one entry of a tower's resource history: the user id, when the transfer happened and the
 * resources moved.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers
{
    public class ResourceTransfer
    {
        [JsonAttribute("u")]
        public long UserId;

        [JsonAttribute("d")]
        public DateTime Date;

        [JsonAttribute("r")]
        public Resources Resources;
    }
}
