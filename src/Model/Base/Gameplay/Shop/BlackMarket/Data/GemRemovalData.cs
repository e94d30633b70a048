namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    using System;
    using Json;

    [Serializable]
    public class GemRemovalData
    {
        /// <summary>
        /// The lowest level of gem that can be removed.
        /// </summary>
        [Json("f")]
        public int GemLevelFrom; // Минимальный уровень снимаемого камня

        /// <summary>
        /// The highest level of gem that can be removed.
        /// </summary>
        [Json("t")]
        public int GemLevelTo;  // Максимальный уровень снимаемого камня
    }
}
