/*
 * Turns one tournament quest state into a sector button, or into a selector button that stands for
 * all tournaments, and opens the matching form when clicked. Set fills the displayed properties
 * once and stores the button state and a user reference to the quest state. Subscribe and
 * RefreshOnNormalized later read those two stored fields, so Set has to succeed first. After that,
 * only Duration is recalculated on each normalized refresh.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Tournaments
{
    /// <summary>
    /// The bound properties are written in Set. Only Duration is rewritten later, by
    /// RefreshOnNormalized.
    /// </summary>
    public class TournamentSectorButtonContext : RefreshableContext
    {
        public readonly StringProperty DeadlineTimeText = new StringProperty();
        public readonly StringProperty Duration = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty CollectedPoints = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty TournamentStateId = new IntProperty();
        public readonly IntProperty TournamentsAmount = new IntProperty();
        public readonly BoolProperty TournamentRewardExistance = new BoolProperty();
        public readonly BoolProperty AnyCompletedExistance = new BoolProperty();
        /// <summary>
        /// This reference is resolved again against the current user in Subscribe,
        /// RefreshOnNormalized and OpenTournament, and it is passed on to the tournament form.
        /// </summary>
        private UserRef<QuestState> _tournamentRef;
        private TournamentButtonState _state;

        public TournamentSectorButtonContext()
        {
        }

        /// <summary>
        /// Both button states need a tournament completion and a quest with at least one statistics
        /// weight. If either is missing, nothing is set, not even _state.
        /// </summary>
        public void Set(UserReadContext user, Params data)
        {
            // Only the first completion entry is read, so a state with an empty Completions list
            // returns here before the index is taken.
            if (data.State == null || data.State.Completions == null || data.State.Completions.Count == 0 || data.State.Completions[0].Tournament == null)
            {
                return;
            }
            Quest quest = user.Quests[data.State.QuestId];
            if (quest == null || quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0)
            {
                return;
            }
            var completion = data.State.Completions[0].Tournament;
            // _state and _tournamentRef are written before the switch, so the later callbacks see
            // the same mode that Set used here.
            _state = data.ButtonState;
            _tournamentRef = new UserRef<QuestState>(user, data.State);
            switch (data.ButtonState)
            {
                case TournamentButtonState.SimpleButton:
                    TypeId.Set(TournamentHelper.GetTournamentType(quest));
                    // The deadline text depends only on whether the state is Completed.
                    DeadlineTimeText.Set(TournamentHelper.GetTimeDeadlineText(data.State.StateId == QuestStateId.Completed));
                    Name.Set(quest.Name);
                    // Both CollectedPoints and the reward check below use the same point total.
                    int userPoints = TournamentHelper.GetUserPoints(quest, completion);
                    CollectedPoints.Set(userPoints);
                    TournamentStateId.Set((int)data.State.StateId);
                    TournamentRewardExistance.Set(TournamentRewardHelper.CheckRewardExistance(user, quest, data.State, userPoints));
                    break;
                case TournamentButtonState.SelectorOnSector:
                    {
                        // The selector button's TypeId is the number of TournamentStatsType
                        // members minus one. For example, with four members it is 3.
                        int value = System.Enum.GetValues(typeof(TournamentStatsType)).Length - 1;
                        TypeId.Set(value);
                        break;
                    }
            }
            // Duration, IconIndex and the two counters are set in both states. IconIndex reads the
            // first statistics weight, which the earlier check guarantees exists.
            Duration.Set(TournamentHelper.GetTournamentDuration(user, data.State));
            IconIndex.Set(TournamentHelper.GetTournamentIconColorIndex(quest.StatisticsWeights[0].StatsType));
            AnyCompletedExistance.Set(data.AnyCompletedExistance);
            TournamentsAmount.Set(data.TournamentsAmount);
        }

        protected override void Subscribe(UserReadContext user)
        {
            switch (_state)
            {
                case TournamentButtonState.SimpleButton:
                    // If there is no stored tournament, the button subscribes to nothing.
                    if (_tournamentRef.IsNull)
                    {
                        return;
                    }
                    QuestState questState = _tournamentRef.Get(user);
                    // The button listens for changes to its own quest state. The periodic refresh
                    // that updates Duration runs only while that state is not Completed.
                    Subscriber.Enable(user.Quests.QuestStateChanged, questState);
                    if (questState.StateId != QuestStateId.Completed)
                    {
                        Subscriber.EnableOnNormalized();
                    }
                    break;
                case TournamentButtonState.SelectorOnSector:
                    // The selector always refreshes periodically, because RefreshOnNormalized
                    // picks which tournament to show each time.
                    Subscriber.EnableOnNormalized();
                    break;
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            QuestState questState = null;
            switch (_state)
            {
                case TournamentButtonState.SimpleButton:
                    if (_tournamentRef.IsNull)
                    {
                        // With nothing to measure, the periodic refresh turns itself off rather
                        // than running with a null state.
                        Subscriber.DisableOnNormalized();
                        return;
                    }
                    questState = _tournamentRef.Get(user);
                    break;
                case TournamentButtonState.SelectorOnSector:
                    var statesList = TournamentHelper.GetOrderedTournaments(user).ToList();
                    if (statesList.Count == 0)
                    {
                        Subscriber.DisableOnNormalized();
                        return;
                    }
                    // The selector shows the first unfinished tournament in the helper's order,
                    // and falls back to the first one if all are completed. For example, with
                    // states [Completed, Active] it shows the Active one.
                    questState = statesList.FirstOrDefault((QuestState t) => t.StateId != QuestStateId.Completed) ?? statesList[0];
                    break;
            }
            Duration.Set(TournamentHelper.GetTournamentDuration(user, questState));
        }

        /// <summary>
        /// The single-tournament button opens the tournament form only when it holds a reference.
        /// The selector button always opens the selector form, without a state.
        /// </summary>
        public void OpenTournament()
        {
            switch (_state)
            {
                case TournamentButtonState.SimpleButton:
                    if (!_tournamentRef.IsNull)
                    {
                        AppViewModel.Forms.Open(FormType.TournamentForm, new TournamentContext.State
                        {
                            TournamentUserRef = _tournamentRef
                        });
                    }
                    break;
                case TournamentButtonState.SelectorOnSector:
                    AppViewModel.Forms.Open(FormType.TournamentSelectorForm, null);
                    break;
            }
        }
        /// <summary>
        /// Params is the input to Set. TournamentsAmount and AnyCompletedExistance are copied
        /// straight into their properties.
        /// </summary>
        public struct Params
        {
            public QuestState State;

            public TournamentButtonState ButtonState;

            public int TournamentsAmount;

            public bool AnyCompletedExistance;
        }

        public enum TournamentButtonState
        {
            SelectorOnSector,
            SimpleButton
        }
    }
}
