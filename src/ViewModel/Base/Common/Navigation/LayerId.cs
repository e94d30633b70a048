/*
 * Names the UI layers 0 to 8, from Ground up to WaitingView.
 */
namespace Assets.ViewModel.Base.Common.Navigation
{
    public enum LayerId {
        Ground = 0,
        Navigation,
        Forms,
        Notification,
        Wizard,
        Popups,
        Alerts,
        ErrorAlerts,
        WaitingView
    }
}
