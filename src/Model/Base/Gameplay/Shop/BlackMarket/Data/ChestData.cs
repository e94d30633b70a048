namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Json;

    /// <summary> Data for Chest type item. </summary>
    [Serializable]
    public class ChestData
    {
        /// <summary>
        /// The lowest gem level the chest may give, inclusive.
        /// </summary>
        [Json("f")]
        public int GemLevelFrom; // Минимальный уровень камня разрешенного к получению 

        /// <summary>
        /// The highest gem level the chest may give.
        /// </summary>
        [Json("t")]
        public int GemLevelTo; // Максимальный уровень камня разрешенного к получению 

        /// <summary>
        /// How many random gems the chest gives.
        /// </summary>
        [Json("c")]
        public int GemCount; // Количество получаемых случайных камней
    }
}
