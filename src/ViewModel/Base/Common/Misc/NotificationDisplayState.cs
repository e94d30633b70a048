/*
 * Tracks a notification's display phase: None, then Opening, Display and Closing.
 */
namespace Assets.ViewModel.Base.Common.Misc
{
    public enum NotificationDisplayState {
        None = 0,
        Opening,
        Display,
        Closing
    }
}
