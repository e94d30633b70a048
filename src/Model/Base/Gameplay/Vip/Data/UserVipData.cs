namespace Assets.Model.Base.Gameplay.Vip.Data
{
    /// <summary>
    /// The user's VIP points and level, and the active VIP period if there is one.
    /// </summary>
    public class UserVipData
    {
        [JsonAttribute("p")]
        public int VipPoints;

        [JsonAttribute("l")]
        public int? VipLevel;

        [JsonAttribute("n")]
        public int VipPointsToAddNext;

        [JsonAttribute("d")]
        public int DaysInSerie;

        [JsonAttribute("s")]
        public VipState ActiveState;
    }
}
