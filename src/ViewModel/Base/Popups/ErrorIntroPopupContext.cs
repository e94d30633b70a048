/*
 * Popup view model with no state or bound properties; clicking it asks the login view model to
 * restart through RequestRestart.
 */
namespace Assets.ViewModel.Base.Popups
{
  public class ErrorIntroPopupContext : Common.Contextes.PopupContext<ErrorIntroPopupContext.State>
  {
    public ErrorIntroPopupContext()
    {
    }

    protected override void Set()
    {
    }

    public void OnClick()
    {
      AppViewModel.Login.RequestRestart();
    }

    public class State
    {
    }
  }
}
