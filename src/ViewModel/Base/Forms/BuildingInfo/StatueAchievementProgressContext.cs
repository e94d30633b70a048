/*
 * Shows achievement progress as "current/required" text and a value from 0 to 1. Set stores the
 * quest state as a user reference and zeroes the time-left value. SetFullProgress instead clears
 * the reference and shows a full bar with the given value on both sides. While a reference is
 * held, Subscribe listens for changes to that quest's state. Refresh hides the progress once the
 * quest is completed and otherwise recomputes it from the user's stats.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.BuildingInfo
{
    public class StatueAchievementProgressContext : RefreshableContext
    {
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
        public readonly BoolProperty ProgressVisibility = new BoolProperty();

        private UserRef<QuestState> _achievementRef;

        public StatueAchievementProgressContext()
        {

        }

        public void Set(UserReadContext user, QuestState questState)
        {
            _achievementRef = new UserRef<QuestState>(user, questState);
            ProgressTimeLeft.Set(0f);
        }

        public void SetFullProgress(double value)
        {
            // Clearing the reference makes Refresh return early, so later refreshes do not
            // overwrite the full state written here.
            _achievementRef.Reset();
            ProgressValue.Set(1f);
            ProgressText.Set(string.Format("{0}/{1}", value, value));
            ProgressVisibility.Set(true);
        }


        protected override void Subscribe(UserReadContext user)
        {
            var questState = _achievementRef.Get(user);
            // Quests without completion data get no subscription and so are not refreshed on state
            // changes.
            if (questState == null || questState.Completions == null) return;

            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            if (_achievementRef.IsNull) return;

            var acht = _achievementRef.Get(user);
            // Only the Completed state hides the progress. Every other state shows it and
            // recomputes it.
            var isCompleted = acht.StateId == QuestStateId.Completed;
            ProgressVisibility.Set(!isCompleted);
            
            if (!isCompleted)
            {
                UpdateProgress(user);
            }
        }
        
        private void UpdateProgress(UserReadContext user)
        {
            var questState = _achievementRef.Get(user);
            // Only the first completion's stats condition drives the progress.
            if (questState.Completions == null || questState.Completions[0].ByStats == null) return;

            var statsInfo = questState.Completions[0].ByStats;

            int progressValue = (int)user.Stats.GetValue(statsInfo.StatsTypeId);
            // Clamps to the requirement. For example, a stat of 150 against 100 required shows
            // 100/100.
            progressValue = progressValue > statsInfo.ValueRequired
                ? (int)statsInfo.ValueRequired
                : progressValue;

            ProgressValue.Set((float)(progressValue / statsInfo.ValueRequired));
            ProgressText.Set(string.Format("{0}/{1}", progressValue, statsInfo.ValueRequired));
        }
    }
}
