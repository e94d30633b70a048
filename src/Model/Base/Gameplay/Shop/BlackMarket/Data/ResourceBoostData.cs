    using Json;
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Assets.Model.Base.Gameplay.Common;

    /// <summary> Resource boost purchase. </summary>
    [Serializable]
    public class ResourceBoostData
    {
        /// <summary>
        /// The resources the boost applies to.
        /// </summary>
        [Json("r")]
        public Resources Resources;     // Вместилище

        /// <summary>
        /// How long the effect lasts, in seconds.
        /// </summary>
        [Json("d")]
        public double DurationSeconds;  // Длительность эффекта в секундах
    }
}
