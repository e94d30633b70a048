/*
 * Keeps a flag on each story-map item saying whether its quest is closed, recomputed on every
 * refresh from values the base refresh has just set. Story items use the user's quests and raid
 * progress. Other items use the item's map state.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.SideMissions
{
    public class SideMissionFormItemContext : StoryMapItemContext
    {
        #region Properties

        public readonly BoolProperty IsClosedQuest = new BoolProperty();

        #endregion

        #region Methods

        protected override void Refresh(UserReadContext user)
        {
            base.Refresh(user);

            if (IsStory.Value)
            {
                var quest = user.Quests.OpenedStates.FirstOrDefault(state => state.Completions != null && state.Completions.Any(completion =>
                        completion.RaidLocation != null && completion.RaidLocation.StoryId == StoryId && completion.RaidLocation.StepId == StepId));

                // A story step counts as closed only if no opened quest still has a completion at
                // this exact story and step, and the user's completed step for the story has
                // reached StepId; for example, completed step 3 closes steps 1 to 3.
                IsClosedQuest.Set(quest == null && user.Raids.GetCompletedStep(StoryId) >= StepId);
            }
            else
            {
                IsClosedQuest.Set(State.Value == (int) MapItemState.Closed);
            }
        }

        #endregion
    }
}
