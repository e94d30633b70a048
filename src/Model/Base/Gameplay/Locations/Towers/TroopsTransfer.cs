/*
 * One entry of a tower's troops transfer history: which user moved which troops, when, and under
 * which order id.
 */
using System;
using Assets.Model.Base.Gameplay.Troops;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers
{
    public class TroopsTransfer
    {
        [JsonAttribute("i")]
        public long UserId;

        [JsonAttribute("d")]
        public DateTime TransferDate;

        [JsonAttribute("o")]
        public TroopsOrderId OrderId;

        [JsonAttribute("t")]
        public Troops.Troops Troops;
    }
}
