namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Json;

    /// <summary> VIP activator data. </summary>
    [Serializable]
    public class VipActivatorData
    {
        /// <summary>
        /// How long the VIP effect lasts, in seconds.
        /// </summary>
        [Json("d")]
        public double DurationSeconds; // Длительность эффекта в секундах

        /// <summary>
        /// A null value means there is no minimum level.
        /// </summary>
        [Json("l")]
        public int? MinLevel; // Минимальный уровень для активации

        /// <summary>
        /// A null value means there is no maximum level.
        /// </summary>
        [Json("h")]
        public int? MaxLevel; // Максимальный уровень для активации
    }
}
