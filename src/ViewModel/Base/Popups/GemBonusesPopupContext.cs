/*
 * Popup that passes the gem type and level from its state to a GemInfoContext, which supplies the
 * bonus details for the view.
 */
namespace Assets.ViewModel.Base.Popups
{
  using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Popups.ActivategemPopup;

  public class GemBonusesPopupContext : PopupContext<GemBonusesPopupContext.State>
  {
    public class State
    {
      public SceneObjectType GemType;
      public int GemLevel;
    }

    public readonly GemInfoContext GemInfo = new GemInfoContext();

    public GemBonusesPopupContext()
    {
    }

    protected override void Set()
    {
      // GemInfo is rebuilt from the state each time Set runs.
      this.GemInfo.Set(this.CurrentState.GemType, this.CurrentState.GemLevel, true);
    }
  }
}
