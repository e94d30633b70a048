namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Assets.Model.Base.Gameplay.Common;
    using Json;
    
    /// <summary> Resource purchase. </summary>
    [Serializable]
    public class ResourceData
    {
        /// <summary>
        /// The resources that are bought.
        /// </summary>
        [Json("r")]
        public Resources Resources; // Вместилище

        /// <summary>
        /// A null value means there is no lower level bound.
        /// </summary>
        [Json("f")]
        public int? FromLevel;  // Минимальный уровень для покупки (включительно)

        /// <summary>
        /// A null value means there is no upper level bound.
        /// </summary>
        [Json("t")]
        public int? ToLevel;    // Максимальный уровень для покупки (включительно)
    }
}
