/*
 * Selects a gem extraction popup variant, numbered 0 to 2: no extractors, extractors present, or a
 * free extraction.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum ExtractGemPopupType {
        NoExtractors = 0,
        ExtractorsExist,
        FreeExtract
    }


    //#######################################################################
}
