/*
 * Selects which teleport information to show, numbered 0 to 4: item info, random or directed
 * teleport results, or their time limits.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    //#######################################################################
    public enum TeleportInfoType {
        ItemInfo = 0,
        RandomTeleportResultInfo,
        DirectTeleportResultInfo,
        RandomTeleportTimeLimit,
        DirectedTeleportTimeLimit
    }


    //#######################################################################
}
