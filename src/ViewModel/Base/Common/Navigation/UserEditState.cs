/*
 * Input blocking levels: Unblocked (0), ClickersBlocked or Blocked.
 */
namespace Assets.ViewModel.Base.Common.Navigation {
    //------------------------------------------------------------------
    public enum UserEditState {
        Unblocked = 0,
        ClickersBlocked,
        Blocked
    }
}
