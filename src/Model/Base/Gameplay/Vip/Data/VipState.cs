using System;

namespace Assets.Model.Base.Gameplay.Vip.Data
{
    /// <summary>
    /// An active VIP period, opened by a black market activator; Continue renews it at its end.
    /// </summary>
    public class VipState
    {
        [JsonAttribute("a")]
        public int ActivatorId;

        [JsonAttribute("s")]
        public DateTime StartTime;

        [JsonAttribute("e")]
        public DateTime EndTime;

        [JsonAttribute("c")]
        public bool Continue;

        public VipState Clone()
        {
            return (VipState)MemberwiseClone();
        }
    }
}
