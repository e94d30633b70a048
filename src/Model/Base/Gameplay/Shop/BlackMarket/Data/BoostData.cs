namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Json;

    [Serializable]
    public class BoostData
    {
        /// <summary>
        /// An instant time reduction, in seconds.
        /// </summary>
        [Json("d")]
        public double TimeSeconds; // Мгновенное ускорение

        /// <summary>
        /// The multiplier applied to upgrade speed while the boost is active.
        /// </summary>
        [Json("p")]
        public double SpeedUpCoeficient; // Скорость прокачки
        
        /// <summary> Boost is applicable to support troops. </summary>
        [Json("s")]
        public bool ApplicableForSupportTroops;
    }
}
