/*
 * Holds the fixed count of 50 rating items fetched per load.
 */
namespace Assets.ViewModel.Base.Forms.Ratings {
    //-------------------------------------------------------------------
    public static class ItemsAmountHelper {
        public const int ItemsPerLoadAmount = 50;
    }
}
