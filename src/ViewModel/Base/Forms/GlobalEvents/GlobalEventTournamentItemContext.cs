/*
 * Shows a tournament quest in the global events list. Set accepts only a quest state whose first
 * completion carries tournament data, keeps a UserRef to it and fills the fields through SetInfo.
 * Subscribe adds the quest state change event for that state, and Refresh reruns SetInfo through
 * the ref. Each normalization tick updates the timer and tournament state. Once the timer text is
 * empty, the ticks stop and OnDurationFinish is raised. Clicking opens the tournament form with
 * the ref.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Tournaments;
using AppModel = Assets.Model.Base.AppModel;

namespace Assets.ViewModel.Base.Forms.GlobalEvents
{
    public class GlobalEventTournamentItemContext : GlobalEventSelectorItemContext
    {
        private UserRef<QuestState> _tournamentRef;

        public override void Set(UserReadContext user, Params data)
        {
            base.Set(user, data);

            // An empty Completions list returns here before Completions[0] is read.
            if (data.State == null || data.State.Completions == null || data.State.Completions.Count == 0 || data.State.Completions[0].Tournament == null)
                return;

            _tournamentRef = new UserRef<QuestState>(user, data.State);
            SetInfo(user, data.State);
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Without a ref, base.Subscribe is skipped as well, so the item gets no subscriptions
            // at all.
            if (_tournamentRef.IsNull)
                return;

            base.Subscribe(user);

            QuestState state = _tournamentRef.Get(user);
            Quest quest = user.Quests[state.QuestId];
            // A missing quest still leaves the base subscriptions enabled; only the quest state
            // event is skipped.
            if (quest == null)
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, state);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_tournamentRef.IsNull)
                return;

            SetInfo(user, _tournamentRef.Get(user));
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            QuestState state = _tournamentRef.Get(user);
            SetDuration(user, state);
            SetQuestState(user, state);

            if (!string.IsNullOrEmpty(Duration.Value))
                return;

            Subscriber.DisableOnNormalized();
            if (OnDurationFinish != null)
                OnDurationFinish();
        }

        private void SetInfo(UserReadContext user, QuestState state)
        {
            if (state == null || state.Completions == null || state.Completions.Count == 0 || state.Completions[0].Tournament == null)
                return;

            Quest quest = user.Quests[state.QuestId];

            // At least one statistics weight is required, because the icon index reads
            // StatisticsWeights[0].
            if (quest == null || quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0)
                return;

            QuestCompletionTournament currentTournament = state.Completions[0].Tournament;

            // Points, reward flag, name and state are filled only for the ListItem usage; other
            // usages skip straight to the shared fields below.
            switch (TypeOfUsage)
            {
                case UsageType.ListItem:
                    int points = TournamentHelper.GetUserPoints(quest, currentTournament);

                    CollectedPoints.Set(points);

                    RewardExistance.Set(TournamentRewardHelper.CheckRewardExistance(user, quest, state, points));
                    Name.Set(quest.Name);
                    SetQuestState(user, state);
                    break;
            }

            SetDuration(user, state);
            IconIndex.Set(TournamentHelper.GetTournamentIconColorIndex(quest.StatisticsWeights[0].StatsType));
            TypeId.Set(TournamentHelper.GetTournamentType(quest));

            double multValue = TournamentHelper.GetMaxTournamentMultiplier(quest, state);
            TournamentMultiplierValue.Set(multValue);

            // The multiplier icon needs both a value above 1.0 and the feature flag, so a
            // multiplier of exactly 1.0 hides it.
            ShowIcon.Set(multValue > 1.0 && AppModel.Settings.Features.ShowTournamentMaxMultiplier);

            ComplexityIndex.Set((int)quest.TournamentComplexity);
            ComplexityValue.Set(GetLocalizedComplexity(quest.TournamentComplexity));
        }

        /// <summary>
        /// Complexity values not listed map to an empty string.
        /// </summary>
        private static string GetLocalizedComplexity(TournamentComplexity tournamentComplexity)
        {
            switch (tournamentComplexity)
            {
                case TournamentComplexity.Low:
                    return Localizer.Instance.Localize("forms-globalEventsSelector-tournament-complexity-low");
                case TournamentComplexity.Mid:
                    return Localizer.Instance.Localize("forms-globalEventsSelector-tournament-complexity-medium");
                case TournamentComplexity.High:
                    return Localizer.Instance.Localize("forms-globalEventsSelector-tournament-complexity-height");
                default:
                    return string.Empty;
            }
        }

        private void SetDuration(UserReadContext user, QuestState state)
        {
            string durationString = TournamentHelper.GetTournamentDuration(user, state);
            Duration.Set(durationString);
            // Despite its name, isDurationSet is true when the duration text is empty.
            bool isDurationSet = string.IsNullOrEmpty(durationString);
            // For example, a running tournament with a non-empty countdown is active and gets
            // GetTimeDeadlineText(false). A completed one is inactive and gets
            // GetTimeDeadlineText(true), whatever its countdown. A not completed one with an empty
            // countdown is inactive with an empty label.
            IsActive.Set(!isDurationSet && state.StateId != QuestStateId.Completed);
            DeadlineTimeText.Set(!isDurationSet || state.StateId == QuestStateId.Completed
                ? TournamentHelper.GetTimeDeadlineText(state.StateId == QuestStateId.Completed)
                : string.Empty);
        }

        private void SetQuestState(UserReadContext user, QuestState state)
        {
            // The displayed state comes from TournamentHelper rather than straight from
            // state.StateId.
            QuestStateId questState = TournamentHelper.GetTournamentStateId(user, state);
            StateId.Set((int)questState);
            QuestStateText.Set(GlobalEventsHelper.GetQuestStateText(questState));
        }

        protected override void ClickListItem()
        {
            if (!_tournamentRef.IsNull)
                AppViewModel.Forms.Open(FormType.TournamentForm, new TournamentContext.State { TournamentUserRef = _tournamentRef });
        }
    }
}
