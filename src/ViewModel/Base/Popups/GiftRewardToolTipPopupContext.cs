/*
 * Read-only companion to the gift reward popup. With the user read context it resolves the quest
 * and lists only its reward groups. It offers no selection check and no reward command.
 */
namespace Assets.ViewModel.Base.Popups
{
  using Assets.Model.Base.Gameplay;
  using Assets.Model.Base.Gameplay.Quests.Data;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using Assets.ViewModel.Base.Controls.TrophyItems;
  using Assets.ViewModel.Base.Forms.Questinfo;

  public class GiftRewardToolTipPopupContext : PopupContextRefreshable<GiftRewardToolTipPopupContext.State>
  {
    public class State
    {
      public QuestState Quest;
    }

    public readonly ContextList<SelectableTrophyItemGroupContext> Rewards = new ContextList<SelectableTrophyItemGroupContext>();

    public GiftRewardToolTipPopupContext()
      : base()
    {
    }

    protected override void Initialize(UserReadContext user)
    {
      // A null quest, or one the user's quest data cannot resolve, leaves the reward list unset.
      if (this.CurrentState.Quest == null) return;

      int questId = this.CurrentState.Quest.QuestId;
      var quest = user.Quests[questId];

      if (quest == null) return;

      // Rewards are built from the same helper as in the full reward popup, so both popups show
      // the same groups.
      Rewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, this.CurrentState.Quest));
    }

    public void OnClose()
    {
      Close(true);
    }
  }
}
