namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Json;

    /// <summary> Data for VipPoints. </summary>
    [Serializable]
    public class VipPointsData
    {
        /// <summary>
        /// The number of VIP points granted.
        /// </summary>
        [Json("p")]
        public int Points;  // Количество вип-поинтов
    }
}
