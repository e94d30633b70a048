/*
 * Says whether a shown notification may be interrupted: 0 forbids it and 1 allows it.
 */
namespace Assets.ViewModel.Base.Common.Misc {
    public enum NotificationDisplayMode {
        InterruptionForbidden = 0,
        InterruptionAllowed = 1,
    }
}
