/*
 * Intro form view model. Starting a new game shows the progress indicator and then invokes the
 * Continue callback from the state. The login button opens the authorization popup with no state.
 */
namespace Assets.ViewModel.Base.Popups
{
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using System;

  public class FirstIntroContext : FormContext<FirstIntroContext.State>
  {
    public readonly BoolProperty ShowProgress = new BoolProperty();
    public readonly FloatProperty ProgressValue = new FloatProperty();
    public readonly StringProperty ProgressText = new StringProperty();

    public FirstIntroContext()
      : base()
    {
    }

    public void OnNewGame()
    {
      // Without a Continue callback the click does nothing, and the progress indicator stays
      // hidden.
      if (this.CurrentState.Continue != null)
      {
        // Progress is shown before Continue runs, so the indicator is already on while the
        // callback does its work.
        this.ShowProgress.Set(true);
        this.CurrentState.Continue();
      }
    }

    public void OnOpenLoginPopup()
    {
      AppViewModel.Popups.Open(PopupType.AuthorizationPopup, null);
    }

    public class State
    {
      public Action Continue;
    }
  }
}
