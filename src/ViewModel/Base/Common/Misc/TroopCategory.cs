/*
 * Sorts troops into four categories; Regular is 0 and so is the default value.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum TroopCategory {
        Regular = 0,
        Strategy,
        Red,
        Mutant
    }


    //#######################################################################
}
