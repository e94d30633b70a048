/*
 * Shows a personal quest in the global events list. Set checks that the quest exists, keeps a
 * UserRef to its state, and sets the category icon and countdown. Each normalization tick
 * recomputes the countdown through the ref and stops the ticks once it is empty. Clicking opens
 * the quest info form for the same state.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Tournaments;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventPersonalEventItemContext : GlobalEventSelectorItemContext
    {
        /// <summary>
        /// Stays unset when Set returns early, so the later ticks and clicks check IsNull and do
        /// nothing.
        /// </summary>
        private UserRef<QuestState> _questStateRef;

        public override void Set(UserReadContext user, Params data)
        {
            base.Set(user, data);

            if (data.State == null)
                return;

            Quest quest = user.Quests[data.State.QuestId];
            if (quest == null)
                return;

            _questStateRef = new UserRef<QuestState>(user, data.State);

            IconIndex.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, data.State));

            SetDuration(user, data.State);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_questStateRef.IsNull)
                return;

            SetDuration(user, _questStateRef.Get(user));

            if (!string.IsNullOrEmpty(Duration.Value))
                return;

            Subscriber.DisableOnNormalized();
        }

        private void SetDuration(UserReadContext user, QuestState state)
        {

            if (state == null)
                return;

            // A failed or completed quest gets an empty countdown, which makes the next normalized
            // refresh switch the ticks off.
            string durationTimeString = user.Quests.IsFailed(state) || state.StateId == QuestStateId.Completed
                ? string.Empty
                : QuestsHelper.GetQuerstDurationTimeString(user, state, DateFormatModes.ThreeValues);

            Duration.Set(durationTimeString);
        }

        protected override void ClickListItem()
        {
            if (_questStateRef.IsNull)
                return;
            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(_questStateRef));
        }
    }
}
