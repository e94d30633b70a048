namespace Assets.ViewModel.Base.Controls
{
    /// <summary>
    /// Класс описывает сколько ВСЕГО юнитов было задействовано эти учитывают до нокаута так и после
    /// </summary>
    public class TroopsCount
    {
        #region Fields and Properties

        public long? LooseCount;

        public long? TotalCount;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Null counts are treated as zero, so the sum never holds null: {null, 5} plus {2, null}
        /// gives {2, 5}.
        /// </summary>
        public static TroopsCount operator +(TroopsCount a, TroopsCount b)
        {
            var c = new TroopsCount();

            c.LooseCount = (a.LooseCount ?? 0) + (b.LooseCount ?? 0);
            c.TotalCount = (a.TotalCount ?? 0) + (b.TotalCount ?? 0);

            return c;
        }

        #endregion
    }
}
