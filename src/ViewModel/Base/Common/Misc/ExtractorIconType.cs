/*
 * Chooses one of four extractor icons, 0 to 3; the first two names carry level ranges.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum ExtractorIconType {
        Lvl1To8 = 0,
        Lvl1To12,
        Destroyer,
        FreeExtractor
    }


    //#######################################################################
}
