namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Assets.Model.Base.Gameplay.Common;
    using Json;

    /// <summary> Resource consumption activator data. </summary>
    [Serializable]
    public class ResourceConsumptionData
    {
        /// <summary>
        /// The resources whose consumption is affected.
        /// </summary>
        [Json("r")]
        public Resources Resources;     // Вместилище усиления расходов

        /// <summary>
        /// How long the effect lasts, in seconds.
        /// </summary>
        [Json("d")]
        public double DurationSeconds;  // Длительность эффекта в секундах

        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(DurationSeconds); }
        }
    }
}
