using System;
using Assets.Model.Base.Gameplay.Vip.Data;

namespace Assets.Model.Base.Gameplay.Vip
{
    /// <summary>
    /// What a VIP change replaced, so that it can be undone.
    /// </summary>
    public class VipUndoState
    {
        public int PrevVipPoints { get; set; }
        public int? PrevVipLevel { get; set; }
        public VipState PrevActiveState { get; set; }
        public DateTime PrevLastDateVipActivatorUsed { get; set; }
        public DateTime? PrevNextAvailableRobberyDate { get; set; }
    }
}
