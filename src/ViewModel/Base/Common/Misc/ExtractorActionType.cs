/*
 * Lists four extractor actions, implicitly numbered 0 to 3 in declaration order, so inserting a
 * member renumbers the later ones.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum ExtractorActionType {
        Extract,
        GoToMarket,
        Destroy,
        FreeExtract
    }


    //#######################################################################
}
