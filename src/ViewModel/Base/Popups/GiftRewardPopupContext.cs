/*
 * Quest reward popup. Initialize runs with a user read context: it keeps a UserRef to the quest
 * state, then fills the name, outro text and reward groups from the user's quest data. GetReward
 * checks that every selectable reward group has a choice. It then collects the chosen bonus ids,
 * runs CloseQuestCmd through the stored reference and closes the popup.
 */
namespace Assets.ViewModel.Base.Popups
{
  using Assets.Model.Base.Common.Localization;
  using Assets.Model.Base.Gameplay;
  using Assets.Model.Base.Gameplay.Quests;
  using Assets.Model.Base.Gameplay.Quests.Data;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using Assets.ViewModel.Base.Controls.TrophyItems;
  using Assets.ViewModel.Base.Forms.Questinfo;
  using System.Collections.Generic;

  public class GiftRewardPopupContext : PopupContextRefreshable<GiftRewardPopupContext.State>
  {
    public class State
    {
      public QuestState Quest;
    }

    /// <summary>
    /// Created in Initialize and used later by GetReward, after the read context from Initialize is
    /// gone.
    /// </summary>
    private UserRef<QuestState> _questStateRef;

    public readonly ContextList<SelectableTrophyItemGroupContext> Rewards = new ContextList<SelectableTrophyItemGroupContext>();

    public readonly StringProperty Name = new StringProperty();

    public readonly StringProperty Description = new StringProperty();
    public readonly StringProperty ButtonText = new StringProperty();

    public GiftRewardPopupContext()
      : base()
    {
    }

    protected override void Initialize(UserReadContext user)
    {
      // The reference is created before the null checks, so it exists even when the quest cannot
      // be shown.
      this._questStateRef = new UserRef<QuestState>(user, this.CurrentState.Quest);

      if (this.CurrentState.Quest == null) return;

      int questId = this.CurrentState.Quest.QuestId;
      var quest = user.Quests[questId];

      // A quest id that the user's quest data does not resolve leaves the name, description and
      // rewards unset.
      if (quest == null) return;

      Name.Set(quest.Name);
      Description.Set(quest.OutroText);
      Rewards.Set(user, TrophiesHelper.GetTrophyItemContexts(user, this.CurrentState.Quest));
    }

    public void OnClose()
    {
      Close(true);
    }

    public void GetReward()
    {
      var selectedBonusesIds = new List<int>();

      foreach (var reward in this.Rewards)
      {
        // The first selectable group without a selection shows a message and aborts, and no
        // command runs.
        if (!reward.SelectedBonusId.HasValue && reward.IsSelectable)
        {
          AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-bonusWasNotSelected"), DialogResult.Ok, true, null, null, null);
          return;
        }

        // Groups that are not selectable add an id only when they already carry a selection.
        if (reward.SelectedBonusId.HasValue)
        {
          selectedBonusesIds.Add(reward.SelectedBonusId.Value);
        }
      }

      // The command runs without an IfOk handler, so the popup closes on the next line whatever
      // the outcome.
      new CloseQuestCmd(this._questStateRef, selectedBonusesIds).Execute();

      this.Close(false);
    }
  }
}
