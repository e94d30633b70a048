/*
 * Names three extractor kinds, 0 to 2. Destroyer is 1 here but 2 in ExtractorIconType, so casting
 * one enum to the other mismatches.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum ExtractorType {
        Extractor,
        Destroyer,
        FreeExtractor
    }


    //#######################################################################
}
